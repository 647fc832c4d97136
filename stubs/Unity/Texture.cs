// Stands in for the engine's textures and materials: Texture, Texture2D (pixels in CPU memory, pinned so
// native code can write into them), TextureFormat, Sprite, Material. Nothing is drawn.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, YUY2 = 21, RGBA64 = 74 }

    public abstract class Texture : Object
    {
        public abstract int width { get; }
        public abstract int height { get; }
    }

    /// <summary>Pixels in a pinned byte array (RawData) that GetRawTextureData hands out as a NativeArray.</summary>
    public sealed class Texture2D : Texture
    {
        private readonly byte[] m_Data;
        private readonly int m_Width, m_Height;

        /// <summary>Allocates width*height pixels of the format (4 bytes for RGBA32, 8 for RGBA64, 2 for YUY2), zeroed.</summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException($"Texture2D: width and height must be positive ({width}x{height})");
            m_Width = width;
            m_Height = height;
            int bytesPerPixel = textureFormat switch { TextureFormat.RGBA64 => 8, TextureFormat.YUY2 => 2, _ => 4 };
            m_Data = GC.AllocateArray<byte>(width * height * bytesPerPixel, pinned: true);
        }

        private Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Data = Array.Empty<byte>();
        }

        public override int width => m_Width;
        public override int height => m_Height;

        /// <summary>For the host: the pixels, rows from the bottom (empty for an external texture); the memory GetRawTextureData exposes.</summary>
        public byte[] RawData => m_Data;

        /// <summary>A NativeArray over the texture's own pinned memory (not a copy): what is written there is the texture.</summary>
        public unsafe NativeArray<T> GetRawTextureData<T>() where T : unmanaged
        {
            if (m_Data.Length == 0) return new NativeArray<T>(null, 0);
            void* ptr = Unsafe.AsPointer(ref MemoryMarshal.GetArrayDataReference(m_Data));
            return new NativeArray<T>(ptr, m_Data.Length / sizeof(T));
        }

        /// <summary>Would upload the pixels to the GPU; the CPU bytes are the picture here.</summary>
        public void Apply() { }

        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex) =>
            new Texture2D(width, height);

        public void UpdateExternalTexture(IntPtr nativeTex) { }
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        /// <summary>A sprite over a part of a texture; named like the texture.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { name = texture != null ? texture.name : string.Empty };
    }

    /// <summary>Holds nothing; it is only handed around.</summary>
    public class Material : Object { }
}
