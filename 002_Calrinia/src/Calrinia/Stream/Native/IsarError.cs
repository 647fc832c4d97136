/*
 * Lists the status codes that the native plugin calls return. eNone = 0 is success, and every
 * other value names the step or setting that failed, grouped by prefixes such as eDataChannel_ and
 * eConfig_.
 */
using isar.protocol;

using Newtonsoft.Json;


namespace Calrinia.Stream.Native
{
    public enum IsarError
    {
        /// <summary>
        /// Values are explicit and run without gaps from 0 to 32. They are compared with integers
        /// returned across the native boundary, so renumbering an existing member would misread
        /// those results.
        /// </summary>
        eNone = 0,
        eAlreadyInitialized = 1,
        eInvalidHandle = 2,
        ePeerConnectionFactory = 3,
        ePeerConnection = 4,
        eDataChannel_Creation = 5,
        eDataChannel_AlreadyExists = 6,
        eDataChannel_Unsupported = 7,
        eDataChannel_Open = 8,
        eDataChannel_Send = 9,
        eDataChannel_MessageTooLong = 10,
        eDataChannel_InvalidConnection = 11,
        eAddTrack = 12,
        eVideoSource = 13,
        eVideoTrack = 14,
        eStartRtcEventLog = 15,
        eConfig_UnsupportedOrMissingRole = 16,
        eConfig_UnsupportedOrMissingEncoder = 17,
        eConfig_UnsupportedOrMissingDecoder = 18,
        eConfig_UnsupportedOrMissingVideoSource = 19,
        eConfig_SignalingInvalidOrMissing = 20,
        eConfig_SignalingIpInvalidOrMissing = 21,
        eConfig_SignalingPortInvalidOrMissing = 22,
        eNotConnected = 23,
        eFileOpen = 24,
        eConfigParse = 25,
        eSdpParse = 26,
        eNoFrame = 27,
        eUnsupportedVersion = 28,
        eInvalidArgument = 29,
        eAudioTrack = 30,
        eAudioTrack_NotInitialized = 31,
        eAlreadyConnected = 32
    }
}
