using Microsoft.MixedReality.SampleQRCodes.WindowsXR;
using UnityEngine;

namespace Microsoft.MixedReality.SampleQRCodes
{
    /// <summary>
    /// Manager that runs the QRCodes Observer and calculates the real world coordinates of the QRCodes
    /// </summary>
    public class QRCodesManager : Singleton<QRCodesManager>
    {
        [Tooltip("Determines if the QR codes scanner should be automatically started.")]
        public bool AutoStartQRTracking = true;

        /// <summary>
        /// True if the sensor is running
        /// </summary>
        public bool IsTrackerRunning { get; private set; } = false;
        /// <summary>
        /// Both flags start false and have private setters, so only this class can change what they
        /// report.
        /// </summary>
        public bool IsSupported { get; private set; } = false;
    }
}
