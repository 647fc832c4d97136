/*
 * Holds the user's settings as one serializable object of public fields. The constructor sets
 * every field from its arguments except three: LastConnectedIP starts empty, while ApplicationMode
 * and NearInteractionModeEnabled keep their defaults of 0 and false.
 */
using System;
using UnityEngine;

/// <summary>
/// The user's settings. Public fields, because DataSourceSettings publishes and writes them by
/// reflection and JsonUtility saves them.
/// </summary>
[Serializable]
public class SettingsHolder
{
    public uint DefaultPort;
    public uint ConnectionTimeout;
    public BandwidthSettings ServerBandwidth;
    /// <summary>
    /// Kept as its own number beside the ServerBandwidth preset; the settings page edits it through
    /// its Kbps field.
    /// </summary>
    public uint ServerBandwidthKbps;
    public CodecSettings CodecPreference;
    public bool EnableLogging;
    public bool ReceiveDepthData;
    public bool EnablePassthrough;
    public bool NearInteractionModeEnabled;
    public ColorSpaceSetting ColorSpaceOfClient;
    public SimulatedControllerType ControllerType;
    public FullScreenMode WindowMode;
    public int ApplicationMode;
    public string DeviceName;
    public string LastConnectedIP;

    public SettingsHolder(uint defaultPort, uint connectionTimeout, bool enableLogging, bool receiveDepthData,
        BandwidthSettings serverBandwidth, bool enablePassthrough, ColorSpaceSetting colorSpaceOfClient,
        SimulatedControllerType controllerType, FullScreenMode windowMode, uint serverBandwidthKbps,
        CodecSettings codecPreference, string deviceName)
    {
        DefaultPort = defaultPort;
        ConnectionTimeout = connectionTimeout;
        EnableLogging = enableLogging;
        ReceiveDepthData = receiveDepthData;
        ServerBandwidth = serverBandwidth;
        EnablePassthrough = enablePassthrough;
        ColorSpaceOfClient = colorSpaceOfClient;
        ControllerType = controllerType;
        WindowMode = windowMode;
        ServerBandwidthKbps = serverBandwidthKbps;
        CodecPreference = codecPreference;
        DeviceName = deviceName;
        // Not a constructor argument, so a newly made holder starts with no last connected address
        // rather than null.
        LastConnectedIP = string.Empty;
    }
}
