/*
 * Converts between Unity's left-handed types and the Isar structs. The handedness helpers mirror
 * the Z axis, and the ToIsar overloads copy components into Isar vectors, quaternions, poses and
 * joint poses. The projection helpers build or rearrange 4x4 matrices, which are stored column by
 * column in IsarMatrix4x4. The class also maps a native channel description back into a
 * DataChannelDescription and derives a horizontal FOV from a vertical one.
 */
using Calrinia.Stream.DataChannel;
using Calrinia.Stream.Native;
using Calrinia.Stream.Native.Input;
using MixedReality.Toolkit;
using System.Runtime.CompilerServices;
using System;
using UnityEngine;


namespace Calrinia.Stream.Utils
{
    /// <summary>
    /// Utility methods for converting between Isar and Unity structures
    /// </summary>
    public static class Conversion
    {

        /// <summary>
        /// Mirrors the Z axis, e.g. (1, 2, 3) becomes (1, 2, -3); applying it twice returns the
        /// input.
        /// </summary>
        public static Vector3 ToRightHanded(this Vector3 v)
        {
            return new Vector3(v.x, v.y, -v.z);
        }

        public static Matrix4x4 ToRightHanded(this Matrix4x4 m)
        {
            // The constructor takes columns; the third row is negated, as in FlipHandedness.
            return new Matrix4x4(
                new Vector4(m.m00, m.m10, -m.m20, m.m30),
                new Vector4(m.m01, m.m11, -m.m21, m.m31),
                new Vector4(m.m02, m.m12, -m.m22, m.m32),
                new Vector4(m.m03, m.m13, -m.m23, m.m33)
            );
        }

        public static Quaternion ToRightHanded(this Quaternion q)
        {
            // Negating z and w gives the same rotation as negating x and y, which is how a
            // rotation looks through a Z-axis mirror.
            return new Quaternion(q.x, q.y, -q.z, -q.w);
        }

        public static IsarPose ToIsar(this Pose cameraRelativePose, bool convertToRightHand = true)
        {
            IsarPose pose = new();
            var tempPosition = cameraRelativePose.position;
            var tempOrientation = cameraRelativePose.rotation;
            pose.Position = ToIsar(convertToRightHand ? ToRightHanded(tempPosition) : tempPosition);
            pose.Orientation = ToIsar(convertToRightHand ? ToRightHanded(tempOrientation) : tempOrientation);
            return pose;
        }

        public static IsarJointPose ToIsar(this HandJointPose pose, bool rotate180AboutY)
        {
            // The joint is turned half a turn about its own Y axis before the handedness switch.
            var rotation = rotate180AboutY ? pose.Rotation * Quaternion.Euler(0, 180, 0) : pose.Rotation;
            // Rotation and position are both mirrored on Z; the radius passes through unchanged
            // and the accuracy is always High.
            return new IsarJointPose(rotation.ToRightHanded().ToIsar(), pose.Position.ToRightHanded().ToIsar(), pose.Radius, IsarJointPoseAccuracy.High);
        }

        /// <summary>
        /// Divides component by component, e.g. (96, 54) / (1920, 1080) gives (0.05, 0.05).
        /// </summary>
        public static Vector2 Div(this Vector2 v, Vector2 divisor)
        {
            // A zero divisor component gives infinity or NaN in that component instead of
            // throwing.
            return new Vector2(v.x / divisor.x, v.y / divisor.y);
        }

        public static IsarMatrix4x4 ToIsarProj(Matrix4x4 m)
        {
            // Target columns fill in order: column 0 takes (m11, m01, m02, m03) and column 1 takes
            // (m10, m00, m12, m13), so m00 and m11 trade places, while source rows 2 and 3 become
            // target columns 2 and 3. For example, m00 = 0.5 and m11 = 1 give M00 = 1 and M11 =
            // 0.5.
            return new IsarMatrix4x4(
                m.m11, m.m01, m.m02, m.m03,
                m.m10, m.m00, m.m12, m.m13,
                m.m20, m.m21, m.m22, m.m23,
                m.m30, m.m31, m.m32, m.m33
                );
        }

        /// <summary>
        /// Negates the third row in place, the same mirror that ToRightHanded(Matrix4x4) returns as
        /// a new matrix; calling it twice restores the input.
        /// </summary>
        public static void FlipHandedness(ref Matrix4x4 value)
        {
            value.m20 *= -1.0F;
            value.m21 *= -1.0F;
            value.m22 *= -1.0F;
            value.m23 *= -1.0F;
        }

        public static IsarQuaternion ToIsar(this Quaternion r)
        {
            return new IsarQuaternion(r.x, r.y, r.z, r.w);
        }

        public static IsarVector3 ToIsar(this Vector3 p)
        {
            return new IsarVector3(p.x, p.y, p.z);
        }

        internal static DataChannelDescription FromIsar(IsarChannelDescription remoteDescription)
        {
            var dataChannelDescription = new DataChannelDescription();
            dataChannelDescription.Name = remoteDescription.name;
            dataChannelDescription.Priority = remoteDescription.priority;
            dataChannelDescription.Version = remoteDescription.version;
            // Only exactly 1 maps to true, so a native value of 2 becomes false.
            dataChannelDescription.RequiresLargeMessages = remoteDescription.requiresLargeMessages == 1;
            dataChannelDescription.Reliable = remoteDescription.reliable == 1;
            return dataChannelDescription;
        }

        internal static IsarMatrix4x4 CalculateProjMatrix(float verticalFOV, float aspectR, float nearZ, float farZ)
        {
            // The cotangent of half the field of view: at a 90 degree FOV it is 1/tan(45°) = 1.
            float cotHalfFovY = 1.0f / Mathf.Tan(Mathf.Deg2Rad * (verticalFOV / 2.0f));
            float nearFarRange = farZ - nearZ;

            // Each written line fills one column, giving M22 = -(f+n)/(f-n), M32 = -2fn/(f-n) and
            // M23 = -1. With FOV 90, aspect 2, near 0.1 and far 100: M00 = 0.5, M11 = 1, M22 ≈
            // -1.002, M32 ≈ -0.2002. Equal near and far divide by zero and produce infinities.
            return new IsarMatrix4x4(
                (cotHalfFovY / aspectR),       0.0f,                                         0.0f,                           0.0f,
                0.0f,                          cotHalfFovY,                                  0.0f,                           0.0f,
                0.0f,                          0.0f,                                       -(farZ + nearZ) / nearFarRange, -(2 * farZ * nearZ) / nearFarRange,
                0.0f,                          0.0f,                                       -1.0f,                          0.0f
                );
        }

        internal static float GetHorizontalFovFromVertical(float verticalFOV, float aspectR)
        {
            // The full FOV in radians; it is halved inside Tan. For example a 60 degree vertical FOV
            // with aspect 16/9 gives 2·atan(tan 30°·1.778) ≈ 91.5 degrees.
            float verticalFovRad = Mathf.Deg2Rad * verticalFOV;
            // 57.29578 is 180/π, which turns the radians back into degrees.
            return 2.0f * Mathf.Atan(Mathf.Tan(verticalFovRad / 2.0f) * aspectR) * 57.29578f;
        }
    }
}
