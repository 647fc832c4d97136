/*
 * Declares the protocol enums for message, input, haptic, track and hand data. HapticData,
 * InputType, MessageType and TrackEnableType keep 0 for NONE, while HapticChannel,
 * JointPoseAccuracy and SpatialInteractionSourceHandedness use 0 for a real value.
 */
namespace isar.protocol
{
    public enum HapticChannel : uint
    {
        Body = 0,
        Trigger = 1,
        ThumbRest = 2
    }

    /// <summary>
    /// With a byte underlying type, values are limited to 0 through 255.
    /// </summary>
    public enum HapticData : byte
    {
        NONE = 0,
        HapticStop = 1,
        HapticVibration = 2,
        HapticPcmVibration = 3,
        HapticAmplitudeEnvelopeVibration = 4
    }

    public enum InputType : byte
    {
        NONE = 0,
        InteractionSourceDetected = 1,
        InteractionSourceLost = 2,
        InteractionSourcePressed = 3,
        InteractionSourceUpdated = 4,
        InteractionSourceReleased = 5
    }

    public enum JointPoseAccuracy
    {
        High = 0,
        Approximate = 1
    }

    public enum MessageType : byte
    {
        NONE = 0,
        XrStereoPose = 1,
        SpatialInput = 2,
        TrackEnable = 3,
        XrFrameInfo = 4,
        XrHeadPose = 5,
        Haptic = 6
    }

    /// <summary>
    /// Unspecified is 0, so a default-initialized value reads as no hand rather than Left or Right.
    /// </summary>
    public enum SpatialInteractionSourceHandedness
    {
        Unspecified = 0,
        Left = 1,
        Right = 2
    }

    public enum TrackEnableType : byte
    {
        NONE = 0,
        CameraCaptureEnable = 1,
        MicrophoneCaptureEnable = 2
    }
}
