using UnityEngine;
namespace Calrinia.Stream.Client.Samples.QR
{
    public class StreamQRCode : MonoBehaviour
    {
        public float initialScale = 3f;
        /// <summary>
        /// Offset of the start position of the appearing animation in multiples of the height of the board plane
        /// </summary>
        public float positionOffset = 2.5f;
        
        public float scaleOffset = 100;

        /// <summary>
        /// Tells if the QR code has already been scanned.
        /// </summary>
        public bool Scanned = false;

        /// <summary>
        /// Tells if the QR code has been centered already
        /// </summary>
        public bool Centered = false;

        public Vector2 tiling;
        public Vector2 noiseTiling;
        public float scale;
        public float sineTime;
        public float cosineTime;
        public Color ScanningColor;
        public bool endAnimation;

        /// <summary>
        /// Public despite the underscore, so Unity serializes it and other scripts can assign it.
        /// </summary>
        public Renderer _renderer;

        /// <summary>
        /// Physical size of the QR code in meters
        /// </summary>
        public float PhysicalSize { get; private set; }
        /// <summary>
        /// Private setters: only this class can change the code text or the scanning state.
        /// </summary>
        public string CodeText { get; private set; }
        public bool IsScanning { get; private set; }
    }
}
