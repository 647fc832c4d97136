/*
 * Declares the plain value types that cross the native streaming boundary: fragment and timing
 * constants, a pose, a 4x4 matrix, graphics device handles with a frame wrapper, and a
 * data-channel description. Apart from a pose's ToString, the members only hold values, and the
 * constructors copy their arguments into fields. The Conversion helpers fill IsarMatrix4x4 column
 * by column and read IsarChannelDescription back into a managed description.
 */
using System;
using System.Runtime.InteropServices;

namespace Calrinia.Stream.Native
{
    internal static class Constants
    {
        internal const string STREAM_CLIENT_DLL_NAME = "stream_client_unity_plugin";
        public const uint MAX_NO_FRAGMENT_LENGTH_KB = 8192;
        public const uint MAX_FRAGMENT_LENGTH_KB = 8192;
        public const uint FRAGMENT_HEADER_LENGTH = 20;
        public const uint FRAGMENT_HEADER_IDENTIFIER = 0x40;
        public const uint MAX_MESSAGE_COLLECTIONS = 10;
        public const int DELAYED_TASK_TIMEOUT = 100;

        /// <summary>
        /// A static field rather than a const. It holds the same 8192 as MAX_FRAGMENT_LENGTH_KB,
        /// cast to int with no scaling, and because it is not readonly it can be reassigned at run
        /// time.
        /// </summary>
        public static int MAX_FRAGMENT_LENGTH = (int)MAX_FRAGMENT_LENGTH_KB;
    }

    public struct IsarPose
    {
        public IsarVector3 Position;
        public IsarQuaternion Orientation;

        public override string ToString()
        {
            // Prints position, then orientation in X, Y, Z, W order, e.g. Pose[(1,2,3), (0,0,0,1)]
            // for an identity rotation at (1,2,3); the floats use the current culture's
            // formatting.
            return string.Format(
                "Pose[({0},{1},{2}), ({3},{4},{5},{6})]",
                Position.X,
                Position.Y,
                Position.Z,
                Orientation.X,
                Orientation.Y,
                Orientation.Z,
                Orientation.W
            );
        }
    }

    public struct IsarMatrix4x4
    {
        /// <summary>
        /// Fields run column by column (M00, M10, M20, M30 is the first column), the same order as
        /// Unity's Matrix4x4 fields, so the memory layout is column-major.
        /// </summary>
        public float M00;
        public float M10;
        public float M20;
        public float M30;
        public float M01;
        public float M11;
        public float M21;
        public float M31;
        public float M02;
        public float M12;
        public float M22;
        public float M32;
        public float M03;
        public float M13;
        public float M23;
        public float M33;

        /// <summary>
        /// Arguments come in the same column-major order as the fields, so a call written as four
        /// lines of four values fills one column per line.
        /// </summary>
        public IsarMatrix4x4(float m00, float m10, float m20, float m30, float m01, float m11, float m21, float m31,
            float m02, float m12
            , float m22, float m32, float m03, float m13, float m23, float m33)
        {
            M00 = m00;
            M10 = m10;
            M20 = m20;
            M30 = m30;
            M01 = m01;
            M11 = m11;
            M21 = m21;
            M31 = m31;
            M02 = m02;
            M12 = m12;
            M22 = m22;
            M32 = m32;
            M03 = m03;
            M13 = m13;
            M23 = m23;
            M33 = m33;
        }

        /// <summary>
        /// Copies each element by matching name, so element positions stay as in Unity and no
        /// handedness change is applied.
        /// </summary>
        public IsarMatrix4x4(UnityEngine.Matrix4x4 m)
        {
            M00 = m.m00;
            M10 = m.m10;
            M20 = m.m20;
            M30 = m.m30;
            M01 = m.m01;
            M11 = m.m11;
            M21 = m.m21;
            M31 = m.m31;
            M02 = m.m02;
            M12 = m.m12;
            M22 = m.m22;
            M32 = m.m32;
            M03 = m.m03;
            M13 = m.m13;
            M23 = m.m23;
            M33 = m.m33;
        }
    }

    internal struct IsarGraphicsApiConfig
    {
        /// <summary>
        /// Native handles are stored exactly as given; nothing in this struct acquires or releases
        /// them.
        /// </summary>
        public readonly IntPtr d3dDevice;
        public readonly IntPtr d3dContext;
        public readonly IntPtr renderTargetDesc;
        public readonly IntPtr depthRenderTargetDesc;

        public IsarGraphicsApiConfig(IntPtr device, IntPtr context, IntPtr desc, IntPtr depthDesc)
        {
            d3dDevice = device;
            d3dContext = context;
            renderTargetDesc = desc;
            depthRenderTargetDesc = depthDesc;
        }
    }

    internal struct IsarGraphicsApiFrame
    {
        public readonly FrameInfo frameInfo;
        public readonly IsarGraphicsApiType graphicsApiType;
        public readonly GraphicsApiUnion graphics;

        public IsarGraphicsApiFrame(FrameInfo frameInfo, IsarGraphicsApiType graphicsApiType, GraphicsApiUnion graphics)
        {
            this.frameInfo = frameInfo;
            this.graphicsApiType = graphicsApiType;
            this.graphics = graphics;
        }
    }

    internal struct IsarChannelDescription
    {
        /// <summary>
        /// Marshalled as a pointer to a null-terminated ANSI string when the struct is passed to
        /// native code.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)] public string name;

        public IsarVersion version;
        public ChannelPriority priority;
        /// <summary>
        /// These flags are kept as 0 or 1 in 32-bit fields rather than bool; Conversion.FromIsar
        /// treats only exactly 1 as true.
        /// </summary>
        public UInt32 reliable;
        public UInt32 requiresLargeMessages;

        public IsarChannelDescription(string name, IsarVersion version, ChannelPriority priority,
            UInt32 reliable, UInt32 requiresLargeMessages)
        {
            this.name = name;
            this.version = version;
            this.priority = priority;
            this.reliable = reliable;
            this.requiresLargeMessages = requiresLargeMessages;
        }
    }
}
