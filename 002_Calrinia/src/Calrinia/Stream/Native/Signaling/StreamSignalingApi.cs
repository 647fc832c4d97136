using System;
using System.Runtime.InteropServices;

namespace Calrinia.Stream.Native.Signaling
{
    /// <summary>
    ///  The signaling protocol expects a bi-directional reliable and ordered exchange of text messages (see Signaling
    ///  protocol JSON format) between the server and the client. The websocket protocol should be used wherever 
    ///  possible, but certain platforms could use a custom signaling implementation. 
    ///  To support such custom signaling implementations, StreamingApi offers a C-API with the following functions. 
    /// </summary>
    internal struct StreamSignalingApi
    {
        /// <summary>
        /// Callback that is called when a new Signaling endpoint needs to be created.
        /// The endpoint  should either try the suggested IP/Port or overwrite it with new values.
        /// The resulting values should be passed to Isar_Signaling_OpenConnection.
        /// </summary>
        internal delegate void StartSignalingDelegate(string suggestedIPV4, uint suggestedPort, IntPtr userData);

        /// <summary>
        /// Callback that is called when the current signaling endpoint is not needed anymore.
        /// </summary>
        internal delegate void StopSignalingDelegate(IntPtr userData);

        /// <summary>
        /// Callback that is called when the underlying connection state changes.
        /// </summary>
        internal delegate void ConnectionChangedDelegate(IsarConnectionState state, IntPtr userData);

        /// <summary>
        /// Callback that is called when a Sdp Message should be send to the remote side.
        /// </summary>
        internal delegate void SendSdpDelegate(string sdp, IntPtr userData);

        /// <summary>
        /// Callback that is called when a IceCandidate should be send to the remote side.
        /// </summary>
        internal delegate void SendIceCandidateDelegate(string id, int lineIndex, string candidate, IntPtr userData);

        /// <summary>
        /// Contains all callbacks, and a userData handle for internal usage. The userData handle will be passed to
        /// each of the callback functions.
        /// </summary>
        internal struct StreamSignalingProvider
        {
            /// <summary>
            /// Field order is the native struct layout. Native code calls these delegates for as
            /// long as the provider is registered, so keep them referenced or the garbage collector
            /// may free them.
            /// </summary>
            public IntPtr userData;
            public StartSignalingDelegate Start;
            public StopSignalingDelegate Stop;
            public ConnectionChangedDelegate ConnectionChanged;
            /// <summary>
            /// Outgoing SDP and ICE candidates leave through these callbacks. Incoming ones come
            /// back in through SetRemoteSdp and SetRemoteIceCandidate.
            /// </summary>
            public SendSdpDelegate SendSdp;
            /// <summary>
            /// id, lineIndex and candidate line up with the sdpMid, mLineIndex and candidate
            /// parameters of SetRemoteIceCandidate.
            /// </summary>
            public SendIceCandidateDelegate SendIceCandidate;
        }

        /// <summary>
        /// Method for registering the signaling provider. 
        /// The "connection" object will be returned by Isar_Client_CreateConnection/Isar_Server_CreateConnection.
        /// Will return "isar_signalingInstance" object on success. This object should be used for the
        /// other functions in this file.
        /// </summary>
        internal delegate IsarError IsarRegisterProvider(IsarHandle connection, StreamSignalingProvider provider,
            ref IntPtr isarSignaling);

        /// <summary>
        /// Sets the current remote sdp.
        /// </summary>
        internal delegate IsarError IsarSetRemoteSdp(IntPtr isarSignaling, string sdpDescription);

        /// <summary>
        /// Sets the current remote IceCandidates.
        /// </summary>
        internal delegate IsarError IsarSetRemoteIceCandidate(IntPtr isarSignaling, string sdpMid, int mLineIndex,
            string candidate);


        /// <summary>
        /// Method for setting the connection state. Can be used to notify the native server/client that the
        /// signaling endpoint has been lost without explicitly stopping the connection.
        /// </summary>
        internal delegate IsarError IsarSetConnectionState(IntPtr isarSignaling, bool connected);

        /// <summary>
        /// Filled by Isar_Signaling_CreateApi through the ref argument, and null until that call
        /// returns. Order must match the native function table.
        /// </summary>
        public IsarRegisterProvider RegisterProvider;
        /// <summary>
        /// These take the handle written by RegisterProvider, not the connection handle.
        /// </summary>
        public IsarSetRemoteSdp SetRemoteSdp;
        public IsarSetRemoteIceCandidate SetRemoteIceCandidate;
        public IsarSetConnectionState SetConnectionState;

        [DllImport("stream_client_unity_plugin", EntryPoint = "Isar_Signaling_CreateApi")]
        internal static extern IsarError CreateApi(ref StreamSignalingApi signalingApi);
    }
}
