/*
 * Defines an Input System device layout for a simulated left- or right-hand XR controller whose
 * memory format is MRTKSimulatedControllerState. It exposes the pointer pose as controls and lets
 * StreamInputSimulator handle device commands before the base controller sees them.
 */
using MixedReality.Toolkit.Input.Simulation;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.Scripting;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Simulation;

namespace Calrinia.Stream.Client.Simulation
{
    [InputControlLayout(stateType = typeof(MRTKSimulatedControllerState), 
        commonUsages = new string[] { "LeftHand", "RightHand" },
        isGenericTypeOfDevice = false,
        displayName = "XR Simulated Controller (Stream)")]
    [Preserve]
    public class StreamSimulatedController : XRSimulatedController
    {
        public ControllerSimulationMode SimulationMode { get; set; }

        public Vector3Control PointerPosition { get; private set; }
        public QuaternionControl PointerRotation { get; private set; }

        protected override void FinishSetup()
        {
            base.FinishSetup();

            // The child controls are looked up by name after base setup, so these names must match
            // fields in the state layout.
            PointerPosition = GetChildControl<Vector3Control>("PointerPosition");
            PointerRotation = GetChildControl<QuaternionControl>("PointerRotation");
        }

        protected unsafe override long ExecuteCommand(InputDeviceCommand* commandPtr)
        {
            // When the simulator claims the command, its result is returned and the base device
            // never runs it.
            if(StreamInputSimulator.TryExecuteCommand(commandPtr, out long result))
                return result;
            return base.ExecuteCommand(commandPtr);
        }
    }
}
