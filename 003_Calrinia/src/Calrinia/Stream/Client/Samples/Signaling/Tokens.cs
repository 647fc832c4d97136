namespace Calrinia.Stream.Client.Samples.Signaling
{
    /// <summary>
    /// Mock signaling tokens that are sent by a signaling server.
    /// </summary>
    internal static class Tokens
    {
        /// <summary>
        /// Signaling messages are matched on these exact strings, so each must equal the key the
        /// server sends.
        /// </summary>
        public const string SDP = "Sdp";
        public const string ICE_CANDIDATE = "IceCandidate";
        public const string ICE_MID = "sdp-mid";
        public const string ICE_MLINE_INDEX = "mline-index";
    }
}
