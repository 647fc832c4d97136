/*
 * Declares one delegate type per native client function, plus ClientApi, a struct of those
 * delegates that Create fills through the plugin export Isar_Client_CreateApi. CreateConnection
 * writes an IsarHandle through a ref. The other connection and client members take that handle by
 * value, and DestroyConnection takes it by ref again. Frames, poses, spatial input and CPU images
 * move through the client members once a handle exists.
 */
using Calrinia.Stream.Native.Input;

using System;
using System.Runtime.InteropServices;

namespace Calrinia.Stream.Native
{
    /// <summary>
    /// The handle is an output written through the ref and becomes the value passed to every other
    /// member of ClientApi.
    /// </summary>
    internal delegate IsarError IsarCreateConnection(IsarConfig isarConfig, IsarGraphicsApiConfig gfxConfig,
        ref IsarHandle connectionHandle);
    internal delegate IsarError IsarOpenConnection(IsarHandle connectionHandle, string suggestedIpv4, uint suggestedPort);
    internal delegate IsarError IsarCloseConnection(IsarHandle connectionHandle);
    /// <summary>
    /// Takes the handle by ref, so the native side can rewrite the caller's copy as well as end the
    /// connection.
    /// </summary>
    internal delegate IsarError IsarDestroyConnection(ref IsarHandle connectionHandle);

    /// <summary>
    /// The callback delegate is handed to native code as a function pointer. It must stay
    /// referenced from managed code while registered, because the garbage collector does not see
    /// the native copy.
    /// </summary>
    internal delegate void IsarRegisterConnectionStateHandler(IsarHandle connectionHandle,
        IsarConnectionStateChangedCallback cb, IntPtr userData);
    internal delegate void IsarUnregisterConnectionStateHandler(IsarHandle connectionHandle,
        IsarConnectionStateChangedCallback cb, IntPtr userData);
    internal delegate IsarError IsarGetConnectionInfo(IsarHandle connectionHandle, out IsarConnectionInfo clientInfo);

    /// <summary>
    /// On failure the out frame is still assigned, but only an eNone result says its contents are
    /// usable.
    /// </summary>
    internal delegate IsarError IsarClientPullFrame(IsarHandle connectionHandle, out IsarGraphicsApiFrame videoFrame);
    internal delegate IsarError IsarClientInitCameraTrack(IsarHandle connectionHandle, IsarGraphicsApiConfig gfxConfig);
    internal delegate IsarError IsarClientPushCameraFrame(IsarHandle connectionHandle, IsarGraphicsApiFrame videoFrame, CameraMetadata metadata);

    internal delegate IsarError IsarClientRegisterCameraCaptureEnabledHandler(IsarHandle connectionHandle, IsarCameraCaptureEnabledCallback cb, IntPtr userData);
    internal delegate IsarError IsarClientUnregisterCameraCaptureEnabledHandler(IsarHandle connectionHandle, IsarCameraCaptureEnabledCallback cb, IntPtr userData);
    
    internal delegate void IsarClientPushViewPose_Deprecated(IsarHandle connectionHandle, IsarXrPose_Deprecated pose);
    internal delegate void IsarClientPushViewPose(IsarHandle connectionHandle, IsarXrPose pose);
    internal delegate void IsarClientPushSpatialInput(IsarHandle connectionHandle, ref IsarSpatialInput spatialInput);

    /// <summary>
    /// The caller supplies the destination memory as a raw pointer together with its size, and no
    /// managed array is marshaled.
    /// </summary>
    internal delegate IsarError IsarClientAcquireCpuImage(IsarHandle connectionHandle,
        IsarTextureFormat formatToAcquire, IntPtr data, uint dataSize);

    /// <summary>
    /// The native export fills this struct through a ref, with each delegate field marshaled as a
    /// function pointer in declared order. Version comes first and is not a delegate, so fields
    /// must keep this order to match what native code writes.
    /// </summary>
    internal struct ClientApi
    {
        // Connection Api
        public IsarVersion Version;
        public IsarCreateConnection CreateConnection;
        public IsarOpenConnection OpenConnection;
        public IsarCloseConnection CloseConnection;
        public IsarDestroyConnection DestroyConnection;
        public IsarRegisterConnectionStateHandler RegisterConnectionStateHandler;
        public IsarUnregisterConnectionStateHandler UnregisterConnectionStateHandler;
        public IsarGetConnectionInfo GetConnectionInfo;

        // Client Api
        public IsarClientPullFrame PullFrame;
        public IsarClientInitCameraTrack InitCameraTrack;
        public IsarClientPushCameraFrame PushCameraFrame;
        public IsarClientRegisterCameraCaptureEnabledHandler RegisterCameraCaptureEnabledHandler;
        public IsarClientUnregisterCameraCaptureEnabledHandler UnregisterCameraCaptureEnabledHandler;
        public IsarClientPushViewPose_Deprecated PushViewPose_Deprecated;
        public IsarClientPushViewPose PushViewPose;
        public IsarClientPushSpatialInput PushSpatialInput;
        public IsarClientAcquireCpuImage AcquireCpuImage;

        /// <summary>
        /// No CallingConvention is given, so it uses the platform default (Winapi). The
        /// data-channel CreateApi specifies Cdecl.
        /// </summary>
        [DllImport("stream_client_unity_plugin", EntryPoint = "Isar_Client_CreateApi")]
        internal static extern IsarError Create(ref ClientApi clientApi);
    }
}
