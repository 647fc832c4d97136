/*
 * Simulates head and hand input from Input System actions and feeds it to two
 * StreamSimulatedController devices. Awake resolves the named actions and registers one device per
 * side; OnEnable and OnDisable switch all of those actions on or off, and OnDestroy removes the
 * devices. Each Update runs only while ShouldSimulate is set and the simulator has focus. It
 * handles the three Manager toggles, moves the main camera, then updates the left and right hands
 * against the camera's new pose. A hand update writes a full controller state into its device and
 * raises StreamControllerEvent; losing a hand writes an untracked state and raises SourceLost.
 */
using Calrinia.Stream.Native.Input;
using MixedReality.Toolkit;
using MixedReality.Toolkit.Input.Simulation;
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Simulation;

namespace Calrinia.Stream.Client.Simulation
{
    /// <summary>
    /// Simulates the head (the main camera), both hands or motion controllers and the spatial mouse
    /// from the Manager, Camera, Left Hand and Right Hand action maps, and reports every shown hand
    /// through StreamControllerEvent.
    /// </summary>
    public class StreamInputSimulator : MonoBehaviour
    {
        /// <summary>
        /// One side: its controller, its actions and its pose relative to the camera.
        /// </summary>
        private sealed class SimulatedHand
        {
            internal StreamController Controller;
            /// <summary>
            /// Position and Euler are the hand's offset and angles in the camera's frame, summed
            /// from the axis actions each frame; DefaultPosition is what ResetControls puts
            /// Position back to.
            /// </summary>
            internal Vector3 DefaultPosition, Position, Euler;
            /// <summary>
            /// Shown follows the hand's Toggle action; Detected is true from the SourceDetected
            /// event until the next SourceLost; TriggerPressed is the trigger state last reported,
            /// compared each frame to find press and release edges.
            /// </summary>
            internal bool Shown, Detected, TriggerPressed;
            internal InputAction Toggle, MoveX, MoveY, MoveZ, Pitch, Yaw, Roll, Grip, Trigger, PoseChange;
        }

        /// <summary>
        /// Trigger and grip count as pressed at or above this value: a trigger reading of 0.5 sets
        /// the trigger bit, 0.49 does not.
        /// </summary>
        private const float ButtonPressPoint = 0.5f;

        [SerializeField]
        private InputActionAsset _inputActions;
        [SerializeField]
        private string _managerActionMapName = "Manager";
        [SerializeField]
        private string _cameraActionMapName = "Camera";
        [SerializeField]
        private string _leftControllerActionMapName = "Left Hand";
        [SerializeField]
        private string _rightControllerActionMapName = "Right Hand";

        [SerializeField]
        private ControllerSimulationSettings _leftControllerSettings = new ControllerSimulationSettings();
        [SerializeField]
        private ControllerSimulationSettings _rightControllerSettings = new ControllerSimulationSettings();
        [SerializeField]
        private CameraSimulationSettings _cameraSettings = new CameraSimulationSettings { SimulationEnabled = true };
        [SerializeField]
        private bool _spatialMouseEnabled;

        /// <summary>
        /// Chooses the frame that hand offsets are applied in, and whether the user's pitch, yaw
        /// and roll reach the hand; see UpdateHand.
        /// </summary>
        [SerializeField]
        private ControllerRotationMode _rotationMode = ControllerRotationMode.UserControl;
        [SerializeField]
        [Tooltip("Metres per second at a full axis value")]
        private float _moveSpeed = 1f;
        [SerializeField]
        [Tooltip("Degrees per second at a full axis value")]
        private float _rotationSpeed = 90f;
        /// <summary>
        /// Starting hand offsets in the camera's frame, in metres: 0.15 to the side, 0.1 down and
        /// 0.4 forward.
        /// </summary>
        [SerializeField]
        private Vector3 _leftDefaultPosition = new Vector3(-0.15f, -0.1f, 0.4f);
        [SerializeField]
        private Vector3 _rightDefaultPosition = new Vector3(0.15f, -0.1f, 0.4f);

        private SimulatedHand _left, _right;
        private InputAction _toggleHMD, _toggleController, _toggleMouse;
        private InputAction _cameraMoveX, _cameraMoveY, _cameraMoveZ, _cameraPitch, _cameraYaw, _cameraRoll;
        /// <summary>
        /// The camera pose seen on the first Update that finds a main camera; ResetControls returns
        /// to it only once _cameraStartKnown is set.
        /// </summary>
        private Pose _cameraStartPose;
        private bool _cameraStartKnown;
        private bool _hasFocus = true;
        private bool _shouldSimulate;

        public ControllerSimulationSettings LeftControllerSettings => _leftControllerSettings;
        public ControllerSimulationSettings RightControllerSettings => _rightControllerSettings;
        public CameraSimulationSettings CameraSettings => _cameraSettings;
        /// <summary>
        /// The Manager toggle cycles both sides together, so the left side's mode stands for both.
        /// </summary>
        public ControllerSimulationMode CurrentSimulationMode => _leftControllerSettings.SimulationMode;
        public bool SpatialMouseEnabled => _spatialMouseEnabled;
        public bool IsConnected { get; set; }

        /// <summary>
        /// Turning simulation off loses every detected hand first.
        /// </summary>
        public bool ShouldSimulate
        {
            get => _shouldSimulate;
            set
            {
                // Hands are lost before the flag is cleared, because Update returns early once it
                // is false and no later frame would send their SourceLost.
                if (!value)
                    LoseHands();
                _shouldSimulate = value;
            }
        }

        public event Action<bool> CameraSimulationModeChanged;
        public event Action<ControllerSimulationMode> ControllerSimulationModeChanged;
        public event Action<bool> SpatialMouseModeChanged;
        internal event Action<StreamControllerEventArgs> StreamControllerEvent;

        private void Awake()
        {
            // With no asset assigned, an empty one is created, so the lookups below search an
            // asset rather than a null reference.
            if (_inputActions == null)
                _inputActions = ScriptableObject.CreateInstance<InputActionAsset>();

            _toggleHMD = FindAction(_managerActionMapName, "Toggle HMD");
            _toggleController = FindAction(_managerActionMapName, "Toggle Controller");
            _toggleMouse = FindAction(_managerActionMapName, "Toggle Mouse");

            _cameraMoveX = FindAction(_cameraActionMapName, "Move X");
            _cameraMoveY = FindAction(_cameraActionMapName, "Move Y");
            _cameraMoveZ = FindAction(_cameraActionMapName, "Move Z");
            _cameraPitch = FindAction(_cameraActionMapName, "Pitch");
            _cameraYaw = FindAction(_cameraActionMapName, "Yaw");
            _cameraRoll = FindAction(_cameraActionMapName, "Roll");

            // The hands are created last. SetActionsEnabled reads the actions of both, so they
            // must exist before OnEnable, which Unity runs after Awake.
            _left = CreateHand(Handedness.Left, _leftControllerActionMapName, _leftDefaultPosition, _leftControllerSettings);
            _right = CreateHand(Handedness.Right, _rightControllerActionMapName, _rightDefaultPosition, _rightControllerSettings);
        }

        /// <summary>
        /// Actions are looked up as "map/action", so with the default names the camera's forward
        /// axis is "Camera/Move Z".
        /// </summary>
        private InputAction FindAction(string mapName, string actionName) => _inputActions.FindAction($"{mapName}/{actionName}");

        private SimulatedHand CreateHand(Handedness handedness, string mapName, Vector3 defaultPosition, ControllerSimulationSettings settings)
        {
            // The device name carries the side, which is how the hands aggregator finds it.
            var device = InputSystem.AddDevice<StreamSimulatedController>($"{handedness}Hand Simulated Controller");
            device.SimulationMode = settings.SimulationMode;
            return new SimulatedHand
            {
                Controller = new StreamController(handedness, device),
                DefaultPosition = defaultPosition,
                Position = defaultPosition,
                Toggle = FindAction(mapName, "Toggle"),
                MoveX = FindAction(mapName, "Move X"),
                MoveY = FindAction(mapName, "Move Y"),
                MoveZ = FindAction(mapName, "Move Z"),
                Pitch = FindAction(mapName, "Pitch"),
                Yaw = FindAction(mapName, "Yaw"),
                Roll = FindAction(mapName, "Roll"),
                Grip = FindAction(mapName, "Grip"),
                Trigger = FindAction(mapName, "Trigger"),
                PoseChange = FindAction(mapName, "Pose Change")
            };
        }

        private void OnEnable() => SetActionsEnabled(true);

        private void OnDisable() => SetActionsEnabled(false);

        private void OnDestroy()
        {
            // Removes the devices Awake added, so they do not stay registered with the Input
            // System once this behaviour is gone.
            InputSystem.RemoveDevice(_left.Controller.simulatedController);
            InputSystem.RemoveDevice(_right.Controller.simulatedController);
        }

        private void SetActionsEnabled(bool enable)
        {
            // Lists every action resolved in Awake: three Manager, six camera and ten per hand.
            foreach (var action in new[] { _toggleHMD, _toggleController, _toggleMouse, _cameraMoveX, _cameraMoveY, _cameraMoveZ, _cameraPitch, _cameraYaw, _cameraRoll,
                _left.Toggle, _left.MoveX, _left.MoveY, _left.MoveZ, _left.Pitch, _left.Yaw, _left.Roll, _left.Grip, _left.Trigger, _left.PoseChange,
                _right.Toggle, _right.MoveX, _right.MoveY, _right.MoveZ, _right.Pitch, _right.Yaw, _right.Roll, _right.Grip, _right.Trigger, _right.PoseChange })
            {
                if (enable)
                    action.Enable();
                else
                    action.Disable();
            }
        }

        private void Update()
        {
            // While paused, toggles are not read, nothing moves and no hand events are raised.
            if (!ShouldSimulate || !_hasFocus)
                return;

            float deltaTime = Time.deltaTime;

            if (_toggleHMD.WasPressedThisFrame())
            {
                _cameraSettings.SimulationEnabled = !_cameraSettings.SimulationEnabled;
                CameraSimulationModeChanged?.Invoke(_cameraSettings.SimulationEnabled);
            }
            if (_toggleController.WasPressedThisFrame())
            {
                // Cycles Disabled, then hand joints, then motion controller, then back to
                // Disabled; any other current mode also goes to Disabled.
                SetControllerMode(CurrentSimulationMode == ControllerSimulationMode.Disabled ? ControllerSimulationMode.HandJointSimulation
                    : CurrentSimulationMode == ControllerSimulationMode.HandJointSimulation ? ControllerSimulationMode.MotionController
                    : ControllerSimulationMode.Disabled);
            }
            if (_toggleMouse.WasPressedThisFrame())
            {
                _spatialMouseEnabled = !_spatialMouseEnabled;
                SpatialMouseModeChanged?.Invoke(_spatialMouseEnabled);
            }

            Camera mainCamera = Camera.main;
            if (mainCamera != null)
            {
                Transform cameraTransform = mainCamera.transform;
                // Captured once, on the first frame a main camera exists, before any simulated
                // movement changes it.
                if (!_cameraStartKnown)
                {
                    _cameraStartPose = new Pose(cameraTransform.position, cameraTransform.rotation);
                    _cameraStartKnown = true;
                }
                if (_cameraSettings.SimulationEnabled)
                {
                    // Moves along the camera's own axes; yaw turns about the world's up axis so
                    // the horizon stays level, pitch and roll about the camera's axes.
                    cameraTransform.position += cameraTransform.rotation * ReadAxes(_cameraMoveX, _cameraMoveY, _cameraMoveZ) * (_moveSpeed * deltaTime);
                    // At the default 90 degrees per second, a full yaw axis over a 0.02 second
                    // frame turns the camera 1.8 degrees.
                    Vector3 turn = ReadAxes(_cameraPitch, _cameraYaw, _cameraRoll) * (_rotationSpeed * deltaTime);
                    cameraTransform.rotation = Quaternion.Euler(0, turn.y, 0) * cameraTransform.rotation * Quaternion.Euler(turn.x, 0, turn.z);
                }
            }

            // Both hands are placed after the camera has moved, so they follow it within the same
            // frame.
            UpdateHand(_left, _leftControllerSettings, mainCamera, deltaTime);
            UpdateHand(_right, _rightControllerSettings, mainCamera, deltaTime);
        }

        private void SetControllerMode(ControllerSimulationMode mode)
        {
            // Hands are lost before the mode changes, because UpdateHand returns at once in
            // Disabled mode and would never report them lost.
            if (mode == ControllerSimulationMode.Disabled)
                LoseHands();
            // The settings and the device of each side are set together, so each device reports
            // the mode its settings hold.
            foreach (var (hand, settings) in new[] { (_left, _leftControllerSettings), (_right, _rightControllerSettings) })
            {
                settings.SimulationMode = mode;
                hand.Controller.simulatedController.SimulationMode = mode;
            }
            ControllerSimulationModeChanged?.Invoke(mode);
        }

        private static float Read(InputAction action) => action.ReadValue<float>();

        private static Vector3 ReadAxes(InputAction x, InputAction y, InputAction z) => new Vector3(Read(x), Read(y), Read(z));

        /// <summary>
        /// Moves the hand in the camera's space, gives its device the new state and reports it:
        /// detected first, then pressed or released on trigger edges, otherwise updated.
        /// </summary>
        private void UpdateHand(SimulatedHand hand, ControllerSimulationSettings settings, Camera mainCamera, float deltaTime)
        {
            // In Disabled mode the hand's toggle is ignored, and its device and events are left as
            // they are.
            if (settings.SimulationMode == ControllerSimulationMode.Disabled)
                return;

            if (hand.Toggle.WasPressedThisFrame())
            {
                // Hiding a hand loses it right away; showing it lets the code below send
                // SourceDetected in this same frame.
                hand.Shown = !hand.Shown;
                if (!hand.Shown)
                    LoseHand(hand);
            }
            if (!hand.Shown)
                return;

            // Offsets add up in the camera's frame: a full Move Z axis held for half a second at 1
            // metre per second adds 0.5 to Position.z.
            hand.Position += ReadAxes(hand.MoveX, hand.MoveY, hand.MoveZ) * (_moveSpeed * deltaTime);
            hand.Euler += ReadAxes(hand.Pitch, hand.Yaw, hand.Roll) * (_rotationSpeed * deltaTime);

            // Without a main camera the identity pose is used, so the offsets become world
            // coordinates.
            Pose cameraPose = mainCamera != null ? new Pose(mainCamera.transform.position, mainCamera.transform.rotation) : Pose.identity;
            // CameraAligned keeps only the camera's yaw, so looking up or down does not tilt or
            // lift the hands; the other modes use the full camera rotation.
            Quaternion basis = _rotationMode == ControllerRotationMode.CameraAligned ? Quaternion.Euler(0, cameraPose.rotation.eulerAngles.y, 0) : cameraPose.rotation;
            Vector3 position = cameraPose.position + basis * hand.Position;
            // Only UserControl applies the user's pitch, yaw and roll; in the other modes the hand
            // faces along the basis.
            Quaternion rotation = _rotationMode == ControllerRotationMode.UserControl ? basis * Quaternion.Euler(hand.Euler) : basis;

            float trigger = Read(hand.Trigger), grip = Read(hand.Grip);
            bool triggerPressed = trigger >= ButtonPressPoint;
            // One bit per pressed input: trigger 0.8, grip 0.2 and Pose Change held give the
            // trigger and primary bits, without the grip bit.
            int buttons = (triggerPressed ? 1 << (int)ControllerButton.TriggerButton : 0)
                | (grip >= ButtonPressPoint ? 1 << (int)ControllerButton.GripButton : 0)
                | (hand.PoseChange.IsPressed() ? 1 << (int)ControllerButton.PrimaryButton : 0);

            // Device and pointer share one pose, and the battery is reported full.
            ApplyState(hand, new MRTKSimulatedControllerState
            {
                trigger = trigger,
                grip = grip,
                buttons = (ushort)buttons,
                batteryLevel = 1f,
                trackingState = 3, // position and rotation
                isTracked = true,
                devicePosition = position,
                deviceRotation = rotation,
                pointerPosition = position,
                pointerRotation = rotation
            });

            // Once a hand is detected, a change in the trigger picks Pressed or Released: last
            // reported true and now 0.3 gives SourceReleased, and an unchanged state gives
            // SourceUpdated.
            IsarInputType eventType = !hand.Detected ? IsarInputType.SourceDetected
                : triggerPressed == hand.TriggerPressed ? IsarInputType.SourceUpdated
                : triggerPressed ? IsarInputType.SourcePressed : IsarInputType.SourceReleased;
            // A trigger held when the hand appears is reported as pressed on the next frame.
            if (hand.Detected)
                hand.TriggerPressed = triggerPressed;
            // Set after the event type is chosen, so a newly shown hand's first frame reports
            // SourceDetected.
            hand.Detected = true;
            StreamControllerEvent?.Invoke(new StreamControllerEventArgs(eventType, hand.Controller));
        }

        private static void ApplyState(SimulatedHand hand, MRTKSimulatedControllerState state)
        {
            // The last state is kept so that LoseHand can change only its tracking and inputs and
            // leave the pose where it was.
            hand.Controller.simulatedControllerState = state;
            InputState.Change(hand.Controller.simulatedController, state);
        }

        private void LoseHands()
        {
            // The ShouldSimulate setter calls this, and that setter may be used before Awake has
            // created the hands.
            if (_left == null)
                return;
            LoseHand(_left);
            LoseHand(_right);
        }

        /// <summary>
        /// Marks a detected hand untracked, releases its buttons and reports it lost.
        /// </summary>
        private void LoseHand(SimulatedHand hand)
        {
            // Only a detected hand is reported lost, so repeated calls send at most one
            // SourceLost.
            if (!hand.Detected)
                return;
            hand.Detected = false;
            hand.TriggerPressed = false;
            // Starts from the last state given, so the device keeps its last pose while tracking,
            // buttons, trigger and grip go to zero.
            var state = hand.Controller.simulatedControllerState;
            state.isTracked = false;
            state.trackingState = 0;
            state.buttons = 0;
            state.trigger = state.grip = 0f;
            ApplyState(hand, state);
            StreamControllerEvent?.Invoke(new StreamControllerEventArgs(IsarInputType.SourceLost, hand.Controller));
        }

        /// <summary>
        /// Puts both hands (hidden) and the camera back where they started and forgets which hands
        /// were detected, and switches the spatial mouse off: a new session has been told of
        /// neither, so each is detected again once the user shows or switches it on while connected.
        /// </summary>
        public void ResetControls()
        {
            // The mouse is turned off only if it was on, so listeners hear only of a real change.
            if (_spatialMouseEnabled)
            {
                _spatialMouseEnabled = false;
                SpatialMouseModeChanged?.Invoke(false);
            }
            LoseHands();
            // The hands are null while Awake has not run, and then there is nothing to reset.
            foreach (var hand in new[] { _left, _right })
            {
                if (hand == null)
                    continue;
                // Hidden hands return to their default offsets with no rotation, so showing them
                // again starts from the default pose.
                hand.Position = hand.DefaultPosition;
                hand.Euler = Vector3.zero;
                hand.Shown = false;
            }
            Camera mainCamera = Camera.main;
            // The camera is put back only if its start pose was captured and a main camera still
            // exists.
            if (_cameraStartKnown && mainCamera != null)
                mainCamera.transform.SetPositionAndRotation(_cameraStartPose.position, _cameraStartPose.rotation);
        }

        /// <summary>
        /// Simulation pauses while the simulator does not have the focus (the panel has it).
        /// </summary>
        public void OnFocusChanged(bool hasFocus)
        {
            // Update checks this first, so losing focus freezes the camera and hands and leaves
            // their detected state as it is.
            _hasFocus = hasFocus;
        }

        /// <summary>
        /// Device commands of the simulated controllers (haptics and the like). The simulator
        /// handles none of them, so each goes on to the device's own handling.
        /// </summary>
        public static unsafe bool TryExecuteCommand(InputDeviceCommand* commandPtr, out long result)
        {
            // Returning false with GenericFailure leaves the command unhandled here.
            result = InputDeviceCommand.GenericFailure;
            return false;
        }
    }
}
