/*
 * Declares the structs and enums that carry controller and hand input between managed code and the
 * native streaming plugin, along with two internal structs that hold the same kind of data in
 * Unity types. IsarControllerData bundles the head, controller, hand and tip poses with three
 * pointer-and-length pairs. Each of the five IsarSpatialInputData* structs wraps one
 * IsarInteractionSourceState. IsarSpatialInput pairs an event kind with its data and is what
 * ClientApi.PushSpatialInput takes by ref.
 */
using System;

namespace Calrinia.Stream.Native.Input
{
    /// <summary>
    /// The marshaler copies structs field by field in declaration order, so reordering the fields
    /// here or in the other input structs changes the layout handed to native code.
    /// </summary>
    public struct IsarAxis1D
    {
        public uint identifier;
        public float value;
    }

    public enum IsarAxis1DKind
    {
        IsarAxis1DKind_PRIMARY_TRIGGER = 0,
        IsarAxis1DKind_SECONARDY_TRIGGER = 1,
        IsarAxis1DKind_PRIMARY_SQUEEZE = 2,
        IsarAxis1DKind_SECONDARY_SQUEEZE = 3
    }

    public struct IsarAxis2D
    {
        public uint identifier;
        public IsarVector2 value;
    }

    public enum IsarAxis2DKind
    {
        IsarAxis2DKind_PRIMARY_ANALOG_STICK = 0,
        IsarAxis2DKind_SECONARDY_ANALOG_STICK = 1
    }

    public struct IsarButton
    {
        public uint identifier;
        public bool value;
    }

    public enum IsarButtonKind
    {
        IsarButtonKind_HOME = 0,
        IsarButtonKind_MENU = 1,
        IsarButtonKind_SETTINGS = 2,
        IsarButtonKind_A = 3,
        IsarButtonKind_B = 4,
        IsarButtonKind_X = 5,
        IsarButtonKind_Y = 6,
        IsarButtonKind_PRIMARY_BUMPER = 7,
        IsarButtonKind_SECONDARY_BUMPER = 8,
        IsarButtonKind_PRIMARY_ANALOG_STICK_PRESS = 9,
        IsarButtonKind_SECONDARY_ANALOG_STICK_PRESS = 10,
        IsarButtonKind_PRIMARY_THUMB_REST = 11,
        IsarButtonKind_SECONDARY_THUMB_REST = 12,
        IsarButtonKind_DOCKED_LEFT = 13,
        IsarButtonKind_DOCKED_RIGHT = 14,
        /// <summary>
        /// COUNT equals the number of real kinds, 0 through 14, which is fifteen, so a new kind has
        /// to go before it and COUNT has to be raised.
        /// </summary>
        IsarButtonKind_COUNT = 15
    }

    public struct IsarControllerData
    {
        public uint controllerIdentifier;
        public int handedness;
        public IsarHeadPose headPose;
        public IsarPose controllerPose;
        public IsarHandPose handData;
        /// <summary>
        /// Each IntPtr is paired with the uint count declared right after it. Nothing in this
        /// struct allocates or frees the memory those pointers refer to.
        /// </summary>
        public IntPtr buttons;
        public uint buttonsLength;
        public IntPtr axis1D;
        public uint axis1DLength;
        public IntPtr axis2D;
        public uint axis2DLength;
        public IsarPose tipPose;
    }

    /// <summary>
    /// Counting starts at SourceDetected = 0, while isar.protocol.InputType keeps 0 for NONE. A
    /// same-named kind is therefore one lower here (Pressed is 2 here and 3 there), so a direct
    /// cast between the two enums shifts every kind.
    /// </summary>
    public enum IsarInputType : uint
    {
        SourceDetected = 0,
        SourceLost = 1,
        SourcePressed = 2,
        SourceUpdated = 3,
        SourceReleased = 4
    }

    public struct IsarInteractionSourceState
    {
        public IsarControllerData controllerData;
    }

    /// <summary>
    /// Has the same names and values as isar.protocol.JointPoseAccuracy (High = 0, Approximate =
    /// 1), so a cast between the two keeps the meaning.
    /// </summary>
    public enum IsarJointPoseAccuracy
    {
        High = 0,
        Approximate = 1
    }

    /// <summary>
    /// Passed by ref to ClientApi.PushSpatialInput, so type must name the kind of event that data
    /// holds.
    /// </summary>
    internal struct IsarSpatialInput
    {
        public IsarInputType type;
        public IsarSpatialInputData data;
    }

    public struct IsarSpatialInputDataInteractionSourceDetected
    {
        public IsarInteractionSourceState interactionSourceState;
    }

    public struct IsarSpatialInputDataInteractionSourceLost
    {
        public IsarInteractionSourceState interactionSourceState;
    }

    public struct IsarSpatialInputDataInteractionSourcePressed
    {
        public IsarInteractionSourceState interactionSourceState;
    }

    public struct IsarSpatialInputDataInteractionSourceReleased
    {
        public IsarInteractionSourceState interactionSourceState;
    }

    public struct IsarSpatialInputDataInteractionSourceUpdated
    {
        public IsarInteractionSourceState interactionSourceState;
    }

    internal struct StreamControllerEventArguments
    {
        public IsarInputType EventType;
        public uint ControllerType;
        public int Handedness;
        public StreamControllerState ControllerState;
        public UnityEngine.Vector3 ControllerPosition;
        public UnityEngine.Quaternion ControllerRotation;
        public JointPoseArray HandJoints;
        public IsarPose TipPose;
    }

    internal struct StreamControllerState
    {
        public UnityEngine.Vector2 primary2DAxis;
        public float trigger;
        public float grip;
        public UnityEngine.Vector2 secondary2DAxis;
        public ushort buttons;
        public float batteryLevel;
        public int trackingState;
        public bool isTracked;
        public UnityEngine.Vector3 devicePosition;
        public UnityEngine.Quaternion deviceRotation;
        public UnityEngine.Vector3 pointerPosition;
        public UnityEngine.Quaternion pointerRotation;
    }
}
