/*
 * Declares the native data-channel functions and IsarDataChannelApi, which
 * StreamClient_Create_DataChannelApi fills with the Cdecl convention. Create writes an opaque
 * channel pointer through a ref, and Open, PushData and Close take that pointer by value. Destroy
 * takes it by ref again.
 */
using System;
using System.Runtime.InteropServices;

namespace Calrinia.Stream.Native
{
    internal delegate IsarError IsarCreateDataChannel(IsarHandle connection,
        IsarChannelDescription channelDescription, IsarDataChannelProvider provider, ref IntPtr nativeDataChannel);
    internal delegate IsarError IsarOpenChannel(IntPtr nativeDataChannel);
    /// <summary>
    /// The bytes behind data must stay valid and unmoved for the call, so a managed buffer has to
    /// be pinned or copied to unmanaged memory first.
    /// </summary>
    internal delegate IsarError IsarPushData(IntPtr nativeDataChannel, IntPtr data, uint sizeBytes);
    internal delegate IsarError IsarCloseChannel(IntPtr nativeDataChannel);
    internal delegate IsarError IsarDestroyDataChannel(ref IntPtr nativeDataChannel);
    
    internal struct IsarDataChannelApi
    {
        public IsarCreateDataChannel Create;
        public IsarOpenChannel Open;
        public IsarPushData PushData;
        public IsarCloseChannel Close;
        public IsarDestroyDataChannel Destroy;
        
        [DllImport("stream_client_unity_plugin", EntryPoint = "StreamClient_Create_DataChannelApi", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IsarError CreateApi(ref IsarDataChannelApi dataChannelApi);
    }
}
