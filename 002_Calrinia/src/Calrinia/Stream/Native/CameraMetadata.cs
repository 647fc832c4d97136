using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Calrinia.Stream.Native
{
    /// <summary>
    /// Struct to implement the camera intrinsics.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct CameraIntrinsics
    {
        /// <summary>
        /// width
        /// </summary>
        public uint width;
        /// <summary>
        /// height
        /// </summary>
        public uint height;

        /// <summary>
        /// Focal length along the x axis.
        /// </summary>
        public float focalLengthX;
        /// <summary>
        /// Focal length along the y axis.
        /// </summary>
        public float focalLengthY;

        /// <summary>
        /// Pinhole model camera x coordinate of the principal point.
        /// </summary>
        public float cameraModelPrincipalPointX;
        /// <summary>
        /// Pinhole model camera y coordinate of the principal point.
        /// </summary>
        public float cameraModelPrincipalPointY;

        /// <summary>
        /// Radial k1 distortion coefficient.
        /// </summary>
        public float distortionModelRadialK1;
        /// <summary>
        /// Radial k2 distortion coefficient.
        /// </summary>
        public float distortionModelRadialK2;
        /// <summary>
        /// Radial k3 distortion coefficient.
        /// </summary>
        public float distortionModelRadialK3;

        /// <summary>
        /// Tangential distortion coefficient p1.
        /// </summary>
        public float distortionModelTangentialP1;
        /// <summary>
        /// Tangential distortion coefficient p2.
        /// </summary>
        public float distortionModelTangentialP2;
    };

    /// <summary>
    /// Struct to hold the metadata of a camera.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CameraMetadata
    {
        /// <summary>
        /// The camera intrinsics.
        /// </summary>
        public CameraIntrinsics intrinsics;
        /// <summary>
        /// The camera extrinsics.
        /// </summary>
        public IsarMatrix4x4 extrinsics;
        /// <summary>
        /// The camera properties.
        /// </summary>
        public CameraProperties properties;
    };

    /// <summary>
    /// Struct to hold the properties of a camera.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CameraProperties
    {
        /// <summary>
        /// Auto exposure flag.
        /// </summary>
        public uint autoExposure;
        /// <summary>
        /// Exposure value.
        /// </summary>
        public long exposure;
        /// <summary>
        /// Exposure compensation value.
        /// </summary>
        public float exposureCompensation;
        /// <summary>
        /// White balance value.
        /// </summary>
        public int whiteBalance;
    };
}
