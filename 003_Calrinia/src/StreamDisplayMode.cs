using System;

/// <summary>
/// Describes the current HLA configuration
/// </summary>
public enum StreamDisplayMode
{
    AR,
    VR,
    Auto
}

/// <summary>
/// Stores the streaming quality preferences of the user
/// </summary>
[Serializable]
public enum BandwidthSettings
{
    Low,
    Medium,
    High,
    Advanced
}
