using System;

namespace Calrinia.Stream.Native
{
    public struct IsarConnectionInfo
    {
        

        /// <summary>
        /// Kept as IntPtr so the marshaller does not copy and then free the native buffer, as it
        /// would for a string field. Convert it to a string by hand.
        /// </summary>
        public IntPtr remoteNamePtr;  // holds the char* received from the C-api - we will parse it and make a string

        // version of the StreamingPlugin that the client is currently using.
        // Will be set after success establishment of the stream connection.
        public IsarVersion remoteVersion;

        // current renderConfiguration that the client is using.
        // Will be set after success establishment of the stream connection.
        public RenderConfig renderConfig;
        
        // type of remote device
        // Will be set after success establishment of the stream connection.
        public IsarDeviceType remoteDeviceType;

        // currently used codec
        // Will be set after success establishment of the stream connection.
        public CodecType codecInUse;
    };

    /// <summary>
    /// Numbers match the native states. Failed (4) is distinct from Disconnected (0).
    /// </summary>
    public enum IsarConnectionState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Closing = 3,
        Failed = 4
    }

    /// <summary>
    /// Callback type for connection state changes.
    /// </summary>
    internal delegate void IsarConnectionStateChangedCallback(IsarConnectionState newState, IntPtr userData);

    /// <summary>
    /// One view and one projection matrix per eye, sent through PushViewPose_Deprecated.
    /// </summary>
    public struct IsarXrPose_Deprecated
    {
        public long timestamp;
        public IsarMatrix4x4 viewLeft;
        public IsarMatrix4x4 viewRight;
        public IsarMatrix4x4 projLeft;
        public IsarMatrix4x4 projRight;
    }
}
