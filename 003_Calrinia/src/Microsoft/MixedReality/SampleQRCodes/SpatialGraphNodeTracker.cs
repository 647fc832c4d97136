/*
 * Declares an internal MonoBehaviour with no fields or methods of its own.
 */
using Microsoft.MixedReality.SampleQRCodes.WindowsXR;
using UnityEngine;

namespace Microsoft.MixedReality.SampleQRCodes
{
    internal class SpatialGraphNodeTracker : MonoBehaviour
    {
    }
}
