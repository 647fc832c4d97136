/*
 * Declares the connection settings passed to ClientApi.CreateConnection: frame size and rate,
 * bitrate and feature switches in RenderConfig, and the name, codec, ICE, signaling and device
 * kind in IsarConfig.
 */
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace Calrinia.Stream.Native
{
    public enum IsarDeviceType
    {
        /// <summary>
        /// UNDEFINED is -1, and the implicit members follow AR = 0, so VR is 1, MR is 2 and PC is
        /// 3.
        /// </summary>
        UNDEFINED = -1,
        AR = 0,
        VR,
        MR,
        PC,
    };

    public struct RenderConfig
    {
        public uint width;
        public uint height;
        public uint numViews;
        public uint encoderBitrateKbps;
        public uint framerate;
        public uint depthEnabled;
        public uint posePredictionEnabled;
    }

    internal struct IsarConfig
    {
        /// <summary>
        /// Marshaled as a null-terminated ANSI char*.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string friendlyName;
        public CodecType codecPreference;
        public DiagnosticOptions diagnosticOptions;

        // iceServers
        public uint numIceServers;
        /// <summary>
        /// numIceServers is a separate count, so it has to be kept equal to the array's length.
        /// </summary>
        public IceServerSettings[] iceServers;

        // render/codec settings
        public RenderConfig renderConfig;

        //Signaling endpoints.
        public SignalingConfigStruct signalingConfig;

        public IsarDeviceType deviceType;
    };
}
