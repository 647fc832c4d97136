using System.Runtime.InteropServices;

namespace Calrinia.Stream.Native
{
    /// <summary>
    /// Address of the signaling endpoint, passed by value to StreamClient_CreateConnection.
    /// </summary>
    public struct SignalingConfigStruct
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string ip;
        public int port;
    }

    /// <summary>
    /// Local ports the peer connection may use; zero for both leaves the choice to the library.
    /// </summary>
    public struct PortRangeStruct
    {
        public int minPort;
        public int maxPort;
    }

    /// <summary>
    /// Camera settings the server asks for when it enables camera capture. Only the parameter type
    /// of <see cref="IsarCameraCaptureEnabledCallback"/>; nothing reads it here.
    /// </summary>
    public struct CameraConfiguration
    {
    }
}
