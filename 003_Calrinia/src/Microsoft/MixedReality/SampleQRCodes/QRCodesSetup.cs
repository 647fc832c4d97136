using UnityEngine;

namespace Microsoft.MixedReality.SampleQRCodes
{
    /// <summary>
    /// Helper mono behavior for setting up QRCodes support via the Inspector UI.
    /// </summary>
    public class QRCodesSetup : MonoBehaviour
    {
        /// <summary>
        /// Same name and default as the field on QRCodesManager; the Inspector value replaces this
        /// initializer.
        /// </summary>
        [Tooltip("Determines if the QR codes scanner should be automatically started.")]
        public bool AutoStartQRTracking = true;

        [Tooltip("Visualize the detected QRCodes in the 3d space.")]
        public bool VisualizeQRCodes = true;
    }
}
