/*
 * Declares the callbacks that CreateDataChannel receives for one channel. Each callback's first
 * argument is an IntPtr userData, matching the userData field carried alongside them.
 */
using System;

namespace Calrinia.Stream.Native
{
    internal delegate bool IsRemoteSupportedDelegate(IntPtr userData, IsarChannelDescription remoteDescription);
    internal delegate void OnSupportedChangedDelegate(IntPtr userData, bool supported);
    internal delegate void OnConnectedChangedDelegate(IntPtr userData, bool connected);
    internal delegate void OnDataReceivedDelegate(IntPtr userData, IntPtr data, uint sizeBytes);

    /// <summary>
    /// These delegates become native function pointers, so the struct's delegates must stay
    /// referenced while the channel exists.
    /// </summary>
    internal struct IsarDataChannelProvider
    {
        public IntPtr userData;
        public IsRemoteSupportedDelegate IsRemoteSupported;
        public OnSupportedChangedDelegate OnSupportedChanged;
        public OnConnectedChangedDelegate OnConnectedChanged;
        public OnDataReceivedDelegate OnDataReceived;
    }
}
