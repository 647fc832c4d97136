/*
 * Declares the per-API frame handles, a union over them, the graphics API kinds and the texture
 * formats used when frames cross to native code.
 */
using System;
using System.Runtime.InteropServices;

namespace Calrinia.Stream.Native
{
    /// <summary>
    /// Both members sit at offset 0 and overlap. The two frame structs have identical fields, so
    /// either view reads the same pointers and index.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct GraphicsApiUnion
    {
        [FieldOffset(0)] public readonly GraphicsApiFrameD3D11 d3d11;
        [FieldOffset(0)] public readonly GraphicsApiFrameD3D12 d3d12;
    }

    /// <summary>
    /// Implicit values 0, 1 and 2. Inserting a member shifts them.
    /// </summary>
    internal enum IsarGraphicsApiType
    {
        D3D11,
        D3D12,
        Unity
    }
    
    internal struct GraphicsApiFrameD3D11
    {
        public readonly IntPtr frame;
        public readonly IntPtr depthFrame;
        public readonly uint subResourceIndex;
    }
    
    internal struct GraphicsApiFrameD3D12
    {
        public readonly IntPtr frame;
        public readonly IntPtr depthFrame;
        public readonly uint subResourceIndex;
    }

    /// <summary>
    /// Values are explicit, and ClientApi.AcquireCpuImage takes one of them as the format to
    /// acquire.
    /// </summary>
    public enum IsarTextureFormat
    {
        RGBA32 = 0,
        NV12 = 1,
        RGBA64 = 2
    }
}
