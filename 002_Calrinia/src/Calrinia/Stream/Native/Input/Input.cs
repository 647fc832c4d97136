/*
 * Defines plain value types that carry tracked input: joint poses gathered into hand poses, a head
 * pose, a per-eye pose with timestamps, and a per-eye field of view. IsarFov builds its angles
 * from a Unity camera, and the others only hold values or look entries up by joint kind.
 */
using UnityEngine;
using Calrinia.Stream.Native;

namespace Calrinia.Stream.Native.Input
{
    public struct IsarJointPose
    {
        public IsarQuaternion Orientation;
        public IsarVector3 Position;
        public float Radius;
        public IsarJointPoseAccuracy Accuracy;

        public IsarJointPose(IsarQuaternion orientation, IsarVector3 position, float radius,
            IsarJointPoseAccuracy accuracy)
        {
            Orientation = orientation;
            Position = position;
            Radius = radius;
            Accuracy = accuracy;
        }
    }

    public struct IsarHandPose
    {
        public JointPoseArray JointPoses;

        /// <summary>
        /// The joint kind is cast to int and used as an index into JointPoses, and true is returned
        /// whenever that lookup returns.
        /// </summary>
        public bool TryGetJoint(in IsarHandJointKind jointIndex, out IsarJointPose jointPose)
        {
            jointPose = JointPoses[(int)jointIndex];
            return true;
        }

        /// <summary>
        /// Results are written by position, so jointPoses must be at least as long as jointIndices.
        /// Entry i receives the pose for jointIndices[i].
        /// </summary>
        public bool TryGetJoints(IsarHandJointKind[] jointIndices, IsarJointPose[] jointPoses)
        {
            for (var i = 0; i < jointIndices.Length; i++)
            {
                var jointKind = (int)jointIndices[i];
                jointPoses[i] = JointPoses[jointKind];
            }

            return true;
        }
    }

    public struct IsarHeadPose
    {
        public IsarVector3 Position;
        public IsarVector3 ForwardDirection;
        public IsarVector3 UpDirection;

        public IsarHeadPose(IsarVector3 position, IsarVector3 forwardDirection, IsarVector3 upDirection)
        {
            Position = position;
            ForwardDirection = forwardDirection;
            UpDirection = upDirection;
        }
    }

    /// <summary>
    ///  * @struct IsarXrPose
    ///  * @brief Head poses for both eyes based on OpenXr metadata.
    /// </summary>
    public struct IsarXrPose
    {
        public long frameTimestamp; // The timestamp related to the frame.
        public long poseTimestamp; // The timestamp related to the head poses.
        public IsarPose poseLeft; // The pose used for rendering the frame of the left eye.
        public IsarPose poseRight; // The pose used for rendering the frame of the right eye. 

        public IsarFov fovLeft;
        public IsarFov fovRight;

        public override string ToString()
        {
            return $"FrameTS:{frameTimestamp} - PoseTS:{poseTimestamp}\n" +
                   $"Left(l:{fovLeft.left},r:{fovLeft.right},u:{fovLeft.up},d:{fovLeft.down})=>{poseLeft})\n" +
                   $"Right(l:{fovRight.left},r:{fovRight.right},u:{fovRight.up},d:{fovRight.down})=>{poseRight})";
        }
    }

    public struct IsarFov
    {
        public float left, right, up, down;

        /// <summary>
        /// Stores symmetric half-angles in radians. For example, a 60° vertical field of view at
        /// 1920 by 1080 (aspect about 1.778) gives a horizontal field of view of about 91.5°. That
        /// makes right about 0.798, left about -0.798, up about 0.524 and down about -0.524.
        /// </summary>
        public IsarFov(UnityEngine.Camera camera, float width, float height) : this()
        {
            var vFov = camera.fieldOfView;
            var hFov = UnityEngine.Camera.VerticalToHorizontalFieldOfView(vFov, width / height);
            right = hFov / 2 * Mathf.Deg2Rad;
            left = -right;
            up = vFov / 2 * Mathf.Deg2Rad;
            down = -up;
        }
    }
}
