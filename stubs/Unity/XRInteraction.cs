// Stands in for the XR Interaction Toolkit (UnityEngine.XR.Interaction.Toolkit and its .Inputs and
// .Inputs.Simulation namespaces): interactors with their hovered interactables, hover exit, direct
// input actions, and the simulated controller device.
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public class HoverExitEventArgs { }

    public interface IXRHoverInteractable
    {
        void OnHoverExited(HoverExitEventArgs args);
    }

    public abstract class XRBaseInteractor : MonoBehaviour
    {
        public List<IXRHoverInteractable> interactablesHovered { get; } = new List<IXRHoverInteractable>();
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Inputs
{
    public static class InputActionPropertyExtensions
    {
        /// <summary>
        /// Here the action is enabled even when the property holds an action reference, unlike the
        /// XR Interaction Toolkit, which enables it only for a direct action, one with no
        /// reference.
        /// </summary>
        public static void EnableDirectAction(this InputActionProperty property) => property.action?.Enable();

        /// <summary>
        /// The same holds for disabling: unlike the toolkit, this stub does not skip a property
        /// that holds a reference.
        /// </summary>
        public static void DisableDirectAction(this InputActionProperty property) => property.action?.Disable();
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Inputs.Simulation
{
    /// <summary>The bits of a simulated controller state's buttons field.</summary>
    public enum ControllerButton
    {
        PrimaryButton,
        PrimaryTouch,
        SecondaryButton,
        SecondaryTouch,
        GripButton,
        TriggerButton
    }

    /// <summary>A simulated controller: the state's buttons bits also set the button controls.</summary>
    public class XRSimulatedController : InputDevice
    {
        public Vector3Control devicePosition { get; private set; }
        public QuaternionControl deviceRotation { get; private set; }
        public ButtonControl gripButton { get; private set; }

        protected override void FinishSetup()
        {
            base.FinishSetup();
            devicePosition = GetChildControl<Vector3Control>(nameof(devicePosition));
            deviceRotation = GetChildControl<QuaternionControl>(nameof(deviceRotation));
            gripButton = GetChildControl<ButtonControl>(nameof(gripButton));
        }

        internal override void ApplyState(object state)
        {
            base.ApplyState(state);
            var buttonsField = state.GetType().GetField("buttons");
            if (buttonsField == null) return;
            int buttons = System.Convert.ToInt32(buttonsField.GetValue(state));
            foreach (ControllerButton button in System.Enum.GetValues(typeof(ControllerButton)))
            {
                string controlName = char.ToLowerInvariant(button.ToString()[0]) + button.ToString().Substring(1);
                GetChildControl<ButtonControl>(controlName).WriteValueFromObject((buttons & (1 << (int)button)) != 0);
            }
        }
    }
}
