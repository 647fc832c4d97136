/*
 * Declares the entry points into the native library and the delegate types that native code uses
 * to call back into managed code. Callbacks are registered through the Set functions. SDP and ICE
 * data from the signaling implementation passes unchanged through OnSdpReceived and
 * OnIceCandidateReceived to the matching private native calls.
 */
using System.Runtime.InteropServices;

namespace Calrinia.Stream.Client.Signaling
{
    /// <summary>
    /// @brief Defines the communication channel between the native library
    ///     and Unity. The result of each method depends on your own
    ///     `SignalingBase` implementation.
    /// </summary>
    public class Communication
    {
        // C++ -> C#
        public delegate bool OnSdpCallBackDelegate(string sdp);
        /// <summary>
        /// Private, so it is reached only through OnSdpReceived.
        /// </summary>
        [DllImport("isar-client")]
        private static extern void CallCreateAnswerSdp(string sdp);
        [DllImport("isar-client")]
        internal static extern bool SetOnSdpCallBack(OnSdpCallBackDelegate fp, string sdp);

        /// <summary>
        /// The parameter order and types must match what native code passes when it calls the
        /// function pointer.
        /// </summary>
        public delegate bool OnIceCandidateCallBackDelegate(string sdpMid, int mlineIndex, string candidate);
        [DllImport("isar-client")]
        private static extern void CallAddIceCandidate(string mid, int mline, string candidate);
        [DllImport("isar-client")]
        public static extern bool SetOnIceCandidateCallBack(OnIceCandidateCallBackDelegate fp, string sdpMid, int mlineIndex, string candidate);

        // C# -> C++
        public delegate bool ShouldStartSignalingDelegate();
        public delegate bool StopSignalingDelegate();

        [DllImport("isar-client")]
        public static extern bool SetShouldStartSignalingFP(ShouldStartSignalingDelegate fp);

        [DllImport("isar-client")]
        public static extern bool SetStopSignalingFP(StopSignalingDelegate fp);

        /// <summary>
        /// Its signature fits AndroidSignaling.OnSdpReceived, so it is subscribed to that event
        /// directly.
        /// </summary>
        internal static void OnSdpReceived(string sdp)
        {
            CallCreateAnswerSdp(sdp);
        }

        /// <summary>
        /// Its signature fits AndroidSignaling.OnIceReceived, so it is subscribed directly; the
        /// three values pass through unchanged.
        /// </summary>
        internal static void OnIceCandidateReceived(string mId, int mLineIndex, string candidate)
        {
            CallAddIceCandidate(mId, mLineIndex, candidate);
        }
    }
}
