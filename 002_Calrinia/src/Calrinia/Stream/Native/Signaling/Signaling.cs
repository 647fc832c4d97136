/*
 * Bridges a native signaling layer to managed subclasses. Init pins this object in a GCHandle and
 * registers a provider whose static callbacks use userData to find the instance again, then raise
 * its protected events. Subclasses send answers back through the Set…Internal methods. All native
 * calls are serialized on one lock, and Destroy releases the handle after Init has run.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using AOT;
using System.Runtime.InteropServices;


namespace Calrinia.Stream.Native.Signaling
{
    public abstract class Signaling
    {
        /// <summary>
        /// Serializes Init, Destroy and the outgoing native calls.
        /// </summary>
        object _nativeApiLock = new object();
        StreamSignalingApi _signalingApi;
        IntPtr _nativeSignaling;
        // Holds the callback delegates for as long as the native side may call them.
        StreamSignalingApi.StreamSignalingProvider _provider;

        /// <summary>
        /// Allocated in Init so native callbacks can find this instance from userData. Destroy
        /// frees it.
        /// </summary>
        GCHandle _thisHandle;
        IntPtr _thisPtr;

        /// <summary>
        /// GCHandle.Free throws InvalidOperationException on a handle that was never allocated, so
        /// this must only run after Init.
        /// </summary>
        internal void Destroy()
        {
            lock (_nativeApiLock)
            {
                _thisHandle.Free();
            }
        }

        /// <summary>
        /// The handle is allocated before the provider is built, because its pointer becomes the
        /// provider's userData. The provider is kept in a field so its delegates stay reachable
        /// while the native side may call them.
        /// </summary>
        internal IsarError Init(IsarHandle connectionHandle)
        {
            lock (_nativeApiLock)
            {
                StreamSignalingApi.CreateApi(ref _signalingApi);
                _thisHandle = GCHandle.Alloc(this);
                _thisPtr = GCHandle.ToIntPtr(_thisHandle);

                _provider = new StreamSignalingApi.StreamSignalingProvider
                {
                    userData = _thisPtr,
                    Start = Native_StartSignaling,
                    Stop = Native_StopSignaling,
                    ConnectionChanged = Native_ConnectionChanged,
                    SendSdp = Native_SendSdp,
                    SendIceCandidate = Native_SendIceCandidate
                };

                return _signalingApi.RegisterProvider(connectionHandle, _provider, ref _nativeSignaling);
            }
        }

        /// <summary>
        /// Each static callback turns userData back into the instance and invokes the matching
        /// event directly. A subclass therefore needs a handler attached before the native side
        /// calls, because invoking an event with no handlers throws NullReferenceException.
        /// </summary>
        [MonoPInvokeCallback(typeof(StreamSignalingApi.StartSignalingDelegate))]
        static void Native_StartSignaling(string suggestedIPv4, uint suggestedPort, IntPtr userData)
        {
            ((Signaling)GCHandle.FromIntPtr(userData).Target).StartInternal(suggestedIPv4, suggestedPort);
        }

        [MonoPInvokeCallback(typeof(StreamSignalingApi.StopSignalingDelegate))]
        static void Native_StopSignaling(IntPtr userData)
        {
            ((Signaling)GCHandle.FromIntPtr(userData).Target).StopInternal();
        }

        [MonoPInvokeCallback(typeof(StreamSignalingApi.ConnectionChangedDelegate))]
        static void Native_ConnectionChanged(IsarConnectionState state, IntPtr userData)
        {
            ((Signaling)GCHandle.FromIntPtr(userData).Target).ConnectionChangedInternal(state);
        }

        [MonoPInvokeCallback(typeof(StreamSignalingApi.SendSdpDelegate))]
        static void Native_SendSdp(string sdp, IntPtr userData)
        {
            ((Signaling)GCHandle.FromIntPtr(userData).Target).SendSdpInternal(sdp);
        }

        [MonoPInvokeCallback(typeof(StreamSignalingApi.SendIceCandidateDelegate))]
        static void Native_SendIceCandidate(string id, int lineIndex, string candidate, IntPtr userData)
        {
            ((Signaling)GCHandle.FromIntPtr(userData).Target).SendIceCandidateInternal(id, lineIndex, candidate);
        }

        /// <summary>
        /// These events are raised only from the native callbacks above, and subclasses subscribe
        /// to them.
        /// </summary>
        protected event Action<string, uint> StartInternal;
        protected event Action StopInternal;
        protected event Action<IsarConnectionState> ConnectionChangedInternal;

        protected event Action<string> SendSdpInternal;
        protected event Action<string, int, string> SendIceCandidateInternal;

        /// <summary>
        /// Outgoing calls report success only when the native result is eNone. They also need Init
        /// to have set _nativeSignaling first.
        /// </summary>
        protected bool SetConnectionStateInternal(bool connected)
        {
            lock (_nativeApiLock)
            {
                return _signalingApi.SetConnectionState(_nativeSignaling, connected) == IsarError.eNone;
            }
        }

        /// <summary>
        /// lineIndex and id identify the media line the candidate belongs to, and are passed
        /// through unchanged.
        /// </summary>
        protected bool SetRemoteIceCandidateInternal(string id, int lineIndex, string candidate)
        {
            lock (_nativeApiLock)
            {
                return _signalingApi.SetRemoteIceCandidate(_nativeSignaling, id, lineIndex, candidate) == IsarError.eNone;
            }
        }

        protected bool SetRemoteSdpInternal(string sdpDescription)
        {
            lock (_nativeApiLock)
            {
                return _signalingApi.SetRemoteSdp(_nativeSignaling, sdpDescription) == IsarError.eNone;
            }
        }
    }
}
