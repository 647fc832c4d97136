// Stands in for the engine's UnityEngine.EventSystems: the event system that keeps the selected
// object, and the event trigger component.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private static EventSystem s_Current;

        /// <summary>The scene's event system; one is made on its own object when the scene has none.</summary>
        public static EventSystem current
        {
            get
            {
                if (s_Current == null) s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return s_Current;
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        private void OnEnable()
        {
            s_Current = this;
        }
    }

    public class EventTrigger : MonoBehaviour { }
}
