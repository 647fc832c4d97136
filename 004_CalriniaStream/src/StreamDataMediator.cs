/*
 * Connects the local input simulator to the stream client in two ways. Controller events from the
 * simulator become StreamControllerEventArguments, carrying the button state, device pose, every
 * hand joint pose and a palm pose, and go to the client. Mouse state, when the mouse extension is
 * connected and spatial mouse is on, is copied, converted and pushed through a mouse data channel.
 * The constructor wires the mouse channel, the spatial-mouse and session-end callbacks, and starts
 * disconnected. StartReceivingEvents and StopReceivingEvents switch controller forwarding on and
 * off. QueryMouseState is not called from this class and has to be polled by its owner.
 */
using Calrinia.Stream.Client.Simulation;
using Calrinia.Stream.DataChannel;
using Calrinia.Stream.Native.Input;
using Calrinia.Stream.Utils;
using MixedReality.Toolkit;
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.XR;

namespace Calrinia.Stream
{
    public class StreamDataMediator
    {
        Client.StreamClient _streamClient;
        internal Client.Simulation.StreamInputSimulator InputSimulator { get; private set; }
        public Client.IsarControllerType CurrentSimulatedControllerType { get; set; }
        /// <summary>
        /// Divisor for the raw mouse delta in QueryMouseState.
        /// </summary>
        internal readonly Vector2 NormalizationVector = new Vector2(1920, 1080);

        #region Mouse

        Client.Extensions.MouseInputExtension _mouseInputExtension;
        Mouse _mouseDevice;

        /// <summary>
        /// Reused buffer, overwritten on every QueryMouseState call before it is pushed.
        /// </summary>
        MouseState _currentMouseState;

        #endregion

        public StreamDataMediator(Client.Simulation.StreamInputSimulator inputSimulator, Client.StreamClient streamClient)
        {
            // Either missing dependency is logged and then rejected, with no parameter name on the
            // exception.
            if(inputSimulator == null || streamClient == null) 
            {
                Debug.LogError("[StreamDataMediator]: Input simulator and/or Stream client cannot be null");
                throw new ArgumentNullException();
            }

            _mouseInputExtension = new Client.Extensions.MouseInputExtension();

            InputSimulator = inputSimulator;
            // Spatial-mouse toggles are forwarded to the remote side as a detected message through
            // the mouse extension.
            InputSimulator.SpatialMouseModeChanged += InputSimulator_SpatialMouseModeChanged;
            _streamClient = streamClient;
            // Registering the extension as a data channel is what lets mouse input reach the
            // client.
            _streamClient.DataChannels.Add(_mouseInputExtension);
            _streamClient.SessionEnded += _streamClient_SessionEnded;

            _mouseDevice = InputSystem.GetDevice<Mouse>();

            // Stays disconnected until StartReceivingEvents is called.
            InputSimulator.IsConnected = false;
        }

        #region Callbacks

        private void InputSimulator_SpatialMouseModeChanged(bool enabled)
        {
            _mouseInputExtension.SendDetectedMessage(enabled);
        }
        private void _streamClient_SessionEnded()
        {
            // After a session ends, the mouse extension is added to the client's data channels
            // again and the simulated controls are reset.
            _streamClient.DataChannels.Add(_mouseInputExtension);
            InputSimulator.ResetControls();
        }

        private void InputSimulator_StreamControllerEvent(Client.Simulation.StreamControllerEventArgs args)
        {
            // Events are dropped for a hand whose own settings have SimulationMode None.
            bool isLeftHanded = args.controller.Handedness == Handedness.Left;
            if (isLeftHanded && InputSimulator.LeftControllerSettings.SimulationMode == MixedReality.Toolkit.Input.Simulation.ControllerSimulationMode.None)
                return;
            if (!isLeftHanded && InputSimulator.RightControllerSettings.SimulationMode == MixedReality.Toolkit.Input.Simulation.ControllerSimulationMode.None)
                return;

            var simulatedControllerState = args.controller.simulatedControllerState;

            var node = args.controller.Handedness.ToXRNode();

            JointPoseArray poses;

            // Without an XRNode for the handedness, a hands aggregator, or any single joint pose,
            // nothing is sent for this event.
            if (!node.HasValue
                || XRSubsystemHelpers.HandsAggregator == null
                || !TryFillEntireHandData(XRSubsystemHelpers.HandsAggregator, node.Value, out poses))
            {
                return;
            }

            var controllerState = ToStreamState(args.controller.simulatedController, simulatedControllerState);

            // ControllerType is the HoloLens hands type only while the simulator is in
            // HandJointSimulation; in any other mode it is CurrentSimulatedControllerType.
            var eventData = new StreamControllerEventArguments()
            {
                EventType = args.eventType,
                ControllerState = controllerState,

                ControllerType = (uint)(InputSimulator.CurrentSimulationMode != MixedReality.Toolkit.Input.Simulation.ControllerSimulationMode.HandJointSimulation ? CurrentSimulatedControllerType : Client.IsarControllerType.IsarXRControllerType_HoloLens_Hands),

                Handedness = (int)args.controller.Handedness,

                ControllerPosition = args.controller.simulatedController.devicePosition.value,
                ControllerRotation = args.controller.simulatedController.deviceRotation.value,

                HandJoints = poses
            };

            // The palm joint becomes TipPose; if it can't be read, the event is discarded even
            // though the joint array was already filled.
            if(!XRSubsystemHelpers.HandsAggregator.TryGetJoint(TrackedHandJoint.Palm, node.Value, out var tipPose))
                return;

            // Passes true, as the joint loop does, so the palm pose gets the same conversion as
            // the joints.
            eventData.TipPose = tipPose.Pose.ToIsar(true);

            _streamClient.OnControllerDataChanged(eventData);
        }

        #endregion

        /// <summary>
        /// Copies the MRTK state field by field, except grip, which is read from the device's
        /// gripButton control instead of the state struct.
        /// </summary>
        private StreamControllerState ToStreamState(Client.Simulation.StreamSimulatedController simulatedController, MixedReality.Toolkit.Input.Simulation.MRTKSimulatedControllerState unityControllerState)
        {
            return new StreamControllerState()
            {
                primary2DAxis = unityControllerState.primary2DAxis,
                trigger = unityControllerState.trigger,
                grip = simulatedController.gripButton.value,
                secondary2DAxis = unityControllerState.secondary2DAxis,
                buttons = unityControllerState.buttons,
                batteryLevel = unityControllerState.batteryLevel,
                trackingState = unityControllerState.trackingState,
                isTracked = unityControllerState.isTracked,
                devicePosition = unityControllerState.devicePosition,
                deviceRotation = unityControllerState.deviceRotation,
                pointerPosition = unityControllerState.pointerPosition,
                pointerRotation = unityControllerState.pointerRotation
            };
        }
        private bool TryFillEntireHandData(MixedReality.Toolkit.Subsystems.IHandsAggregatorSubsystem handsAggregator, XRNode node, out JointPoseArray poses)
        {
            poses = new JointPoseArray();

            // Joint indices run from 0 to TotalCount minus 1, so poses is filled in enum order.
            for (int i = 0; i < (int)TrackedHandJoint.TotalCount; i++)
            {
                if (!handsAggregator.TryGetJoint((TrackedHandJoint)i, node, out HandJointPose pose))
                {
                    // The first missing joint stops the loop and leaves poses only partly filled;
                    // the caller then sends nothing.
                    return false;
                }
                poses[i] = pose.ToIsar(rotate180AboutY: true);
            }
            return true;
        }

        public void StopReceivingEvents()
        {
            // Undoes StartReceivingEvents, so controller events stop reaching the client and the
            // simulator stops simulating.
            InputSimulator.StreamControllerEvent -= InputSimulator_StreamControllerEvent;
            InputSimulator.ShouldSimulate = false;
            InputSimulator.IsConnected = false;
        }

        public void StartReceivingEvents()
        {
            // Every call adds one more subscription, and one StopReceivingEvents call removes one.
            InputSimulator.StreamControllerEvent += InputSimulator_StreamControllerEvent;
            InputSimulator.ShouldSimulate = true;
            InputSimulator.IsConnected = true;
        }

        /// <summary>
        /// Queries the current mouse state.
        /// Needs to be polled, because the new input system event based approach uses screenspace only.
        /// </summary>
        public void QueryMouseState()
        {
            // Work only when the setting selects it
            if (_mouseInputExtension.IsConnected && InputSimulator.SpatialMouseEnabled)
            {
                // Set internal structure to current mouse event
                _mouseDevice.CopyState<MouseState>(out _currentMouseState);

                // Convert to viewport space
                _currentMouseState.position = Camera.main.ScreenToViewportPoint(_currentMouseState.position);

                // Normalize to vector that defaults to 1920 * 1080
                _currentMouseState.delta = _currentMouseState.delta.Div(NormalizationVector);

                // Push it to the endpoint
                _mouseInputExtension.PushMouseInput(_currentMouseState);
            }
        }
    }
}
