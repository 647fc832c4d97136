/*
 * Shows the disconnect button while the client manager reports a running session and hides it in
 * any other state, reacting to the manager's state-change event that Start subscribes to.
 */
using UnityEngine;
using MixedReality.Toolkit.UX;
using MixedReality.Toolkit.SpatialManipulation;

namespace Calrinia.Stream.Client
{
    public class DisconnectButtonUtilities : MonoBehaviour
    {
        public PressableButton DisconnectButton;

        [SerializeField]
        private StreamClientManager ClientManager;

        void Start()
        {
            ClientManager.SessionStateChanged += DisconnectButtonUtilities_SessionStateChanged;
        }

        private void DisconnectButtonUtilities_SessionStateChanged(SessionState newState)
        {
            if (newState == SessionState.Running)
            {
                DisconnectButton.gameObject.SetActive(true);
            }
            else
            {
                // The button is hidden only when it is active in the hierarchy, so if a parent is
                // inactive the button's own active flag is left unchanged.
                if (DisconnectButton.gameObject.activeInHierarchy)
                {
                    DisconnectButton.gameObject.SetActive(false);
                }
            }
        }
    }
}
