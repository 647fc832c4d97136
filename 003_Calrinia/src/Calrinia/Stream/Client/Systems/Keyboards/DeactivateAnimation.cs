using UnityEngine;

namespace Calrinia.Stream.Client.Systems.Keyboards
{
    /// <summary>
    /// Deactivate animation
    /// </summary>
    public class DeactivateAnimation : MonoBehaviour
    {
        /// <summary>
        /// Deactivate Gameobject
        /// </summary>
        public void Deactivate()
        {
            // Hides this object and its children; another object must reactivate it later.
            gameObject.SetActive(false);
        }

        public void Active() {
        
        }
    }
}
