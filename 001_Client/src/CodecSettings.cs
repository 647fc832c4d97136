#nullable enable
using UnityEngine;
using UnityEngine.UI;

using Calrinia.Stream.Native;
using Calrinia.Stream.Native.Signaling;

/// <summary>
/// Codec settings.
/// </summary>
[System.Serializable]
public enum CodecSettings
{
    /// <summary>
    /// Auto comes first, so it is the default value of a new field of this type.
    /// </summary>
    Auto,
    H264,
    H265,
    AV1,
    /// <summary>
    /// The 10-bit variants come after the 8-bit codecs.
    /// </summary>
    AV1_10Bit,
    H265_10Bit
};

/// <summary>
/// Color space settings.
/// </summary>
[System.Serializable]
public enum ColorSpaceSetting
{
    Gamma,
    Linear
};
