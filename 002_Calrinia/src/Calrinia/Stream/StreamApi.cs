/*
 * Declares the native stream client plugin's entry points, all using the C calling convention and
 * returning an IsarError status. The session manager calls them in lifecycle order:
 * CreateConnection fills the handle, OpenConnection starts it, CloseConnection stops it and
 * DestroyConnection releases it.
 */
using Calrinia.Stream.Native;
using Calrinia.Stream.Native.Input;
using System;
using System.Runtime.InteropServices;

namespace Calrinia.Stream
{
    internal unsafe struct StreamApi
    {
        /// <summary>
        /// The ice server array's length is read from the third parameter (zero-based index 2), so
        /// iceServersSize must match the array passed.
        /// </summary>
        [DllImport("stream_client_unity_plugin", EntryPoint = "StreamClient_CreateConnection", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IsarError CreateConnection(
            [MarshalAs(UnmanagedType.LPStr)] string friendlyName,
            CodecType codecType,
            uint iceServersSize,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct,
                SizeParamIndex = 2)] IceServerSettings[] iceServerSettings,
            RenderConfig renderConfig,
            SignalingConfigStruct signalingConfig,
            IsarDeviceType deviceType,
            PortRangeStruct portrange,
            ref IsarHandle handle);

        [DllImport("stream_client_unity_plugin", EntryPoint = "StreamClient_OpenConnection", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IsarError OpenConnection(IsarHandle handle);

        [DllImport("stream_client_unity_plugin", EntryPoint = "StreamClient_CloseConnection", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IsarError CloseConnection(IsarHandle handle);

        /// <summary>
        /// The handle is passed by ref, so the native side can write back to the caller's handle
        /// field.
        /// </summary>
        [DllImport("stream_client_unity_plugin", EntryPoint = "StreamClient_DestroyConnection", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IsarError DestroyConnection(ref IsarHandle handle);

        /// <summary>
        /// Buttons and axes go as raw pointers with explicit lengths, so they must stay pinned
        /// until the call returns. UpdateControllerData does this with pinned GCHandles that it
        /// frees in a finally block.
        /// </summary>
        [DllImport("stream_client_unity_plugin", EntryPoint = "StreamClient_SendSpatialInput", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IsarError SendSpatialInput(
            IsarHandle handle,
            IsarInputType type,
            uint controllerIdentifier,
            int handedness,
            IsarHeadPose headPose,
            IsarPose controllerPose,
            IsarPose pointerPose,
            IsarHandPose handData,
            IntPtr buttons, uint buttonsLength,
            IntPtr axis1D, uint axis1DLength,
            IntPtr axis2D, uint axis2DLength,
            IsarPose tipPose);
    }
}
