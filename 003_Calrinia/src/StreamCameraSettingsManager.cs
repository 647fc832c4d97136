using UnityEngine;

/// <summary>
/// Holds the stream camera's settings; the desktop client keeps the engine camera as it is.
/// </summary>
public class StreamCameraSettingsManager : MonoBehaviour
{
}
