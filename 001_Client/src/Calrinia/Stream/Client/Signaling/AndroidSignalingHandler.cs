/*
 * Connects a native streaming library's signaling to a managed SignalingBase implementation, with
 * all state held in static fields. InitSignalingImplementation stores the implementation,
 * registers four managed callbacks with native code through Communication, then subscribes
 * Communication's forwarders to the implementation's SDP and ICE events. Outgoing traffic runs
 * from native code into a callback and on to AndroidSignaling's SendSdp, SendIceCandidate, Start
 * or Stop. Incoming traffic runs from the implementation's events through Communication back to
 * native code. Each callback reads AndroidSignaling, so it must be set before native code fires
 * any of them.
 */
using System;
using Calrinia.Stream.Client.Utilities;
using UnityEngine;

namespace Calrinia.Stream.Client.Signaling
{
    /// <summary>
    /// @brief Maps signaling communication between Unity and Native code.
    /// </summary>
    public class AndroidSignalingHandler
    {
        /// <summary>
        /// Marks the static methods whose delegates are handed to native code as function pointers.
        /// </summary>
        internal class MonoPInvokeCallbackAttribute : Attribute
        {
            public MonoPInvokeCallbackAttribute() { }
        }

        /// <summary>
        /// Shared by all four callbacks; assigned by InitSignalingImplementation.
        /// </summary>
        internal static SignalingBase AndroidSignaling;
        /// <summary>
        /// Address and Port are read only when native code asks to start signaling, so they must
        /// hold their values by then.
        /// </summary>
        internal static String Address;
        internal static uint Port;

        // Native code keeps only the function pointers, so the delegates are held here for as long
        // as it may call back.
        static readonly Communication.OnSdpCallBackDelegate s_OnSdpCallBack = OnSdpCallBack;
        static readonly Communication.OnIceCandidateCallBackDelegate s_OnIceCandidateCallBack = OnIceCandidateCallBack;
        static readonly Communication.ShouldStartSignalingDelegate s_ShouldStartSignaling = ShouldStartSignaling;
        static readonly Communication.StopSignalingDelegate s_StopSignaling = StopSignaling;

        /// <summary>
        /// Registers the four callbacks with native code; the bool results of the setters are not
        /// checked.
        /// </summary>
        internal static void Init()
        {
            Communication.SetOnSdpCallBack(s_OnSdpCallBack, "");
            Communication.SetOnIceCandidateCallBack(s_OnIceCandidateCallBack, "", 0, "");
            Communication.SetShouldStartSignalingFP(s_ShouldStartSignaling);
            Communication.SetStopSignalingFP(s_StopSignaling);
        }

        /// <summary>
        /// Subscribing uses +=, so a second call would forward each received SDP or ICE message to
        /// native code twice.
        /// </summary>
        internal static void RegisterSignalingEventHandlers()
        {
            AndroidSignaling.OnSdpReceived += Communication.OnSdpReceived;
            AndroidSignaling.OnIceReceived += Communication.OnIceCandidateReceived;
        }

        /// <summary>
        /// The implementation is stored before Init so that any callback native code fires right
        /// after registration finds it.
        /// </summary>
        internal static void InitSignalingImplementation(SignalingBase customSignalingImplementation)
        {
            AndroidSignaling = customSignalingImplementation;
            AndroidSignalingHandler.Init();
            AndroidSignalingHandler.RegisterSignalingEventHandlers();
        }

        #region Unity-Native Mapping

        [MonoPInvokeCallbackAttribute]
        static bool OnSdpCallBack(string sdp)
        {
            // Any exception from the implementation is logged and turned into a false return, so
            // no managed exception escapes into the native caller; true means the call returned
            // normally.
            try
            {
                AndroidSignaling.SendSdp(sdp);
                return true;
            }
            catch (Exception e)
            {
                Utilities.Debug.LogError($"[StreamSignalingHandler]: {e.Message}");
            }
            return false;
        }

        [MonoPInvokeCallbackAttribute]
        static bool OnIceCandidateCallBack(string sdpMid, int mlineIndex, string candidate)
        {
            try
            {
                AndroidSignaling.SendIceCandidate(sdpMid, mlineIndex, candidate);
                return true;
            }
            catch (Exception e)
            {
                Utilities.Debug.LogError($"[StreamSignalingHandler]: {e.Message}");
            }
            return false;
        }

        [MonoPInvokeCallbackAttribute]
        static bool ShouldStartSignaling()
        {
            try
            {
                // Start receives Address and Port as they are at the moment native code calls in.
                AndroidSignaling.Start(Address, Port);
                return true;
            }
            catch (Exception e)
            {
                Utilities.Debug.LogError($"[StreamSignalingHandler]: {e.Message}");
            }
            return false;
        }

        [MonoPInvokeCallbackAttribute]
        static bool StopSignaling()
        {
            try
            {
                AndroidSignaling.Stop();
                return true;
            }
            catch (Exception e)
            {
                Utilities.Debug.LogError($"[StreamSignalingHandler]: {e.Message}");
            }
            return false;
        }
        #endregion
    }
}
