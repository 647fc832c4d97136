using UnityEngine;

namespace Calrinia.Stream.Client
{
    /// <summary>
    /// Struct to hold fetched data during Tick()
    /// </summary>
    internal struct StreamTickResult
    {
        public bool hasReceivedFrame;
        public Texture2D receivedTexture;
    }
}
