using UnityEngine;

namespace Microsoft.MixedReality.SampleQRCodes
{
    /// <summary>
    /// Visualizer used for debug purposes to display the code boundary.
    /// </summary>
    public class QRCodesVisualizer : MonoBehaviour
    {
        /// <summary>
        /// Prefab to spawn when QRCode detected.
        /// </summary>
        public GameObject qrCodePrefab = null;

        /// <summary>
        /// Defaults to false; as a public field, the value set in the Inspector takes precedence
        /// over this initializer.
        /// </summary>
        public bool clearExisting = false;
    }
}
