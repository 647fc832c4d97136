/*
 * Turns the rigged hand mesh among the children off while a controller is detected and back on
 * when detection ends, driven by the started and canceled callbacks of a serialized input action.
 * OnEnable caches the visualizer, subscribes the handlers and enables the action, then a coroutine
 * reads the action's state once so a controller already present is handled. OnDisable disables the
 * action and removes both handlers.
 */
using MixedReality.Toolkit.Input;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Inputs;

namespace Calrinia.Stream.Client
{
    /// <summary>
    /// Hide the hand visualization during controller interation to avoid duplicate visualization
    /// </summary>
    public class HideHandVisualizationController : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("The input action we key into to determine whether this controller is tracked or not")]
        InputActionProperty controllerDetectedAction;

        /// <summary>
        /// <see cref="RiggedHandMeshVisualizer"/>
        /// </summary>
        private RiggedHandMeshVisualizer _riggedHandMeshVisualizer;

        private void OnEnable()
        {
            _riggedHandMeshVisualizer = GetComponentInChildren<RiggedHandMeshVisualizer>();

            // With no action assigned, neither the handlers nor the initial state check are set
            // up, and OnDisable skips cleanup for the same reason.
            if (controllerDetectedAction.action == null)
            {
                return;
            }

            controllerDetectedAction.action.started += RenderControllerVisuals;
            controllerDetectedAction.action.canceled += RemoveControllerVisuals;

            controllerDetectedAction.EnableDirectAction();
            StartCoroutine(nameof(WaitForInputInitialization));
        }

        private IEnumerator WaitForInputInitialization()
        {
            // The initial check runs once, at the end of the frame in which the component was
            // enabled.
            yield return new WaitForEndOfFrame();
            EnableHandMesh(!controllerDetectedAction.action.IsPressed()); // This check is nessesary to account for the controller being already active before the calls to set up the event calls
        }

        protected void OnDisable()
        {
            if (controllerDetectedAction.action == null)
            {
                return;
            }

            controllerDetectedAction.DisableDirectAction();

            controllerDetectedAction.action.started -= RenderControllerVisuals;
            controllerDetectedAction.action.canceled -= RemoveControllerVisuals;
        }

        private void RenderControllerVisuals(InputAction.CallbackContext context)
        {
            EnableHandMesh(false);
        }

        private void RemoveControllerVisuals(InputAction.CallbackContext obj)
        {
            EnableHandMesh(true);
        }

        /// <summary>
        /// A missing visualizer is searched for again among the children on every call, so one
        /// added later is found; if there is still none, the call does nothing.
        /// </summary>
        private void EnableHandMesh(bool enable)
        {
            // we might enable multiple hand visualizers during runtime - reassign if necessary
            if (_riggedHandMeshVisualizer == null)
            {
                _riggedHandMeshVisualizer = GetComponentInChildren<RiggedHandMeshVisualizer>();
            }

            if (_riggedHandMeshVisualizer == null)
            {
                return;
            }

            _riggedHandMeshVisualizer.enabled = enable;
        }
    }
}
