using System;
using UnityEngine;
using UnityEngine.Events;
using AOT;
using System.Runtime.InteropServices;
using Calrinia.Stream.Utils;

namespace Calrinia.Stream.DataChannel
{
    /// <summary>
    /// Binds one custom data channel to the native library. Subclasses set Description before
    /// Create and implement receiving and the remote-support check.
    /// </summary>
    public abstract class DataChannel
    {
        object _nativeApiLock = new object();
        IntPtr _nativeDataChannel;
        GCHandle _thisHandle;
        IntPtr _thisPtr;
        Native.IsarDataChannelApi _dataChannelApi;
        // Holds the callback delegates for as long as the native channel may call them.
        Native.IsarDataChannelProvider _provider;

        /// <summary>
        /// Returns the support status of the data channel. Data channels are only supported if both ISAR backend and client implemented the data channel and of it fit the streaming setup (e.g. peer connection or WebSockets).
        /// </summary>
        public bool IsSupported;

        /// <summary>
        /// Returns if a P2P connection was or is established.
        /// </summary>
        public bool IsConnected;

        /// <summary>
        /// Returns the description of the data channel.
        /// </summary>
        public DataChannelDescription Description;

        /// <summary>
        /// OnDataReceived is called as soon data arrived from the backend. The data is a copy of the received bytes.
        /// </summary>
        protected abstract void OnDataReceived(byte[] data);

        /// <summary>
        /// IsRemoteSupported is called whenever the ISAR backend wants to check if we (the client) support the remote data channel.
        /// </summary>
        /// <param name="remoteDescription"></param>
        protected abstract bool IsRemoteSupported(DataChannelDescription remoteDescription);

        /// <summary>
        /// Every static callback catches and logs all exceptions, so none propagate back into
        /// native code.
        /// </summary>
        [MonoPInvokeCallback(typeof(Native.OnSupportedChangedDelegate))]
        static void Native_OnSupportedChanged(IntPtr userData, bool supported)
        {
            try
            {
                var self = (DataChannel)GCHandle.FromIntPtr(userData).Target;
                self.OnSupportedChanged(supported);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Native_IsRemoteSupported is called whenever the ISAR backend wants to check if we (the client) supports the remote data channel.
        /// </summary>
        /// <param name="remoteDescription"></param>
        [MonoPInvokeCallback(typeof(Native.IsRemoteSupportedDelegate))]
        static bool Native_IsRemoteSupported(IntPtr userData, Native.IsarChannelDescription remoteDescription)
        {
            try
            {
                var self = (DataChannel)GCHandle.FromIntPtr(userData).Target;
                var description = Conversion.FromIsar(remoteDescription);
                return self.IsRemoteSupported(description);
            }
            catch (Exception e)
            {
                // On any failure the remote channel is reported as unsupported.
                UnityEngine.Debug.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// OnConnectedChanged is called everytime the data channels are connected or disconnected from the client.
        /// </summary>
        /// <param name="connected"></param>
        [MonoPInvokeCallback(typeof(Native.OnConnectedChangedDelegate))]
        static void Native_OnConnectedChanged(IntPtr userData, bool connected)
        {
            try
            {
                var self = (DataChannel)GCHandle.FromIntPtr(userData).Target;
                self.OnConnectedChanged(connected);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// OnDataReceived is called as soon data arrived from the backend. The IsarEventData contains a pointer to the received data and their size. You have to copy the data since it will only validate during the callback.
        /// </summary>
        [MonoPInvokeCallback(typeof(Native.OnDataReceivedDelegate))]
        static void Native_OnDataReceived(IntPtr userData, IntPtr data, uint sizeBytes)
        {
            try
            {
                var self = (DataChannel)GCHandle.FromIntPtr(userData).Target;
                // The subclass gets its own array, so it may keep it after the callback returns.
                var array = new byte[sizeBytes];
                Marshal.Copy(data, array, 0, (int)sizeBytes);

                self.OnDataReceived(array);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Registers this channel for the connection, using Description as it is at this moment.
        /// Pair it with Destroy to release the native channel and the handle.
        /// </summary>
        internal Native.IsarError Create(Native.IsarHandle connectionHandle)
        {
            lock (_nativeApiLock)
            {
                Native.IsarDataChannelApi.CreateApi(ref _dataChannelApi);
                // A missing Create entry point throws instead of returning an IsarError.
                if (_dataChannelApi.Create == null)
                {
                    throw new Exception("Could not create data channel API!");
                }

                // The native struct takes flags as uint, so true maps to 1 and false to 0.
                var description = new Native.IsarChannelDescription
                {
                    name = Description.Name,
                    version = Description.Version,
                    priority = Description.Priority,
                    reliable = (uint)(Description.Reliable ? 1 : 0),
                    requiresLargeMessages = (uint)(Description.RequiresLargeMessages ? 1 : 0),
                };

                // The handle is allocated only after the check above, so a throw leaves no handle
                // to free.
                _thisHandle = GCHandle.Alloc(this);
                _thisPtr = GCHandle.ToIntPtr(_thisHandle);

                _provider = new Native.IsarDataChannelProvider
                {
                    userData = _thisPtr,
                    IsRemoteSupported = Native_IsRemoteSupported,
                    OnSupportedChanged = Native_OnSupportedChanged,
                    OnConnectedChanged = Native_OnConnectedChanged,
                    OnDataReceived = Native_OnDataReceived,
                };

                return _dataChannelApi.Create(connectionHandle, description, _provider, ref _nativeDataChannel);
            }
        }

        /// <summary>
        /// Overrides should call the base method, because PushData relies on IsConnected being kept
        /// current here.
        /// </summary>
        protected virtual void OnConnectedChanged(bool connected)
        {
            lock (_nativeApiLock)
            {
                IsConnected = connected;
            }
    }

        /// <summary>
        /// Returns false without touching the native side while disconnected. It also returns false
        /// when the native push does not return eNone.
        /// </summary>
        protected bool PushData(byte[] data)
        {
            lock (_nativeApiLock)
            {
                if (!IsConnected)
                {
                    return false;
                }

                // The array is pinned only for the native call so the collector cannot move it.
                // The native side may use the pointer only until PushData returns.
                var pinnedData = GCHandle.Alloc(data, GCHandleType.Pinned);
                var dataPointer = pinnedData.AddrOfPinnedObject();
                var result = _dataChannelApi.PushData(_nativeDataChannel, dataPointer, (uint)data.Length);
                pinnedData.Free();

                return result == Native.IsarError.eNone;
            }
        }

        void OnSupportedChanged(bool supported)
        {
            lock (_nativeApiLock)
            {
                IsSupported = supported;
            }
        }

        internal void Destroy()
        {
            lock (_nativeApiLock)
            {
                // A channel whose session failed before Create holds nothing to release.
                if (!_thisHandle.IsAllocated)
                    return;
                // The native channel is destroyed first because callbacks still find this instance
                // through the handle until then.
                _dataChannelApi.Destroy(ref _nativeDataChannel);
                _thisHandle.Free();
            }
        }
    }

    public struct DataChannelDescription : IEquatable<DataChannelDescription>
    {
        public string Name { get; set; }
        public Native.IsarVersion Version { get; set; }
        public Native.ChannelPriority Priority { get; set; }
        public bool Reliable { get; set; }
        public bool RequiresLargeMessages { get; set; }

        public DataChannelDescription(
            string name,
            Native.IsarVersion version,
            Native.ChannelPriority priority,
            bool reliable,
            bool requiresLargeMessages
            )
        {
            Name = name;
            Version = version;
            Priority = priority;
            Reliable = reliable;
            RequiresLargeMessages = requiresLargeMessages;
        }

        /// <summary>
        /// Equality uses Name only. Version, priority and flags are ignored.
        /// </summary>
        public bool Equals(DataChannelDescription other)
        {
            return Name == other.Name;
        }
    }
}
