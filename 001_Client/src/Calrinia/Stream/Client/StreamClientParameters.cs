/*
 * Bundles the settings for one connection, set once through the constructor and read through
 * get-only properties. StreamDesktopClient reads them when it starts a connection and turns them
 * into native session settings.
 */
using System.Collections.Generic;
using Calrinia.Stream.Native;

namespace Calrinia.Stream.Client
{
    /// <summary>
    /// The values a connection is set up with.
    /// </summary>
    public class StreamClientParameters
    {
        public uint BandwidthKbps { get; }
        /// <summary>
        /// StreamDesktopClient turns Codec into a CodecType by its name, so every member used here
        /// needs a CodecType member with the same name.
        /// </summary>
        public CodecSettings Codec { get; }
        public bool EnableLogging { get; }
        /// <summary>
        /// A custom signaling transport; null uses the native signaling.
        /// </summary>
        public Native.Signaling.Signaling Signaling { get; }
        public string DeviceName { get; }
        public ColorSpaceSetting ColorSpace { get; }
        public bool ReceiveDepth { get; }
        public IsarControllerType ControllerType { get; }
        /// <summary>
        /// IceServers and PortRange may be null: StreamDesktopClient then passes an empty server
        /// array and a zeroed PortRangeStruct.
        /// </summary>
        public List<IceServerSettings> IceServers { get; }
        public PortRangeStruct? PortRange { get; }

        public StreamClientParameters(uint bandwidthKbps, CodecSettings codec, bool enableLogging, Native.Signaling.Signaling signaling,
            string deviceName, ColorSpaceSetting colorSpace, bool receiveDepth, IsarControllerType controllerType,
            List<IceServerSettings> iceServers, PortRangeStruct? portRange)
        {
            BandwidthKbps = bandwidthKbps;
            Codec = codec;
            EnableLogging = enableLogging;
            Signaling = signaling;
            DeviceName = deviceName;
            ColorSpace = colorSpace;
            ReceiveDepth = receiveDepth;
            ControllerType = controllerType;
            IceServers = iceServers;
            PortRange = portRange;
        }
    }
}
