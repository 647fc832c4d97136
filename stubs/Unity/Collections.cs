// Stands in for the engine's Unity.Collections NativeArray<T> (here only a view over memory the engine owns,
// as Texture2D.GetRawTextureData hands out) and Unity.Collections.LowLevel.Unsafe's GetUnsafePtr.
namespace Unity.Collections
{
    public unsafe struct NativeArray<T> where T : unmanaged
    {
        internal readonly void* m_Buffer;
        private readonly int m_Length;

        internal NativeArray(void* buffer, int length)
        {
            m_Buffer = buffer;
            m_Length = length;
        }

        /// <summary>Number of elements.</summary>
        public int Length => m_Length;
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class NativeArrayUnsafeUtility
    {
        /// <summary>The address of the first element; native code may write Length elements there.</summary>
        public static void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : unmanaged => nativeArray.m_Buffer;
    }
}
