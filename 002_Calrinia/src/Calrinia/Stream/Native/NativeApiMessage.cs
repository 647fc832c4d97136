/*
 * Declares frame metadata: the pose, texture format and near/far planes of a frame, plus an
 * optional focus plane.
 */
using Calrinia.Stream.Native.Input;


namespace Calrinia.Stream.Native
{
    /// <summary>
    /// Focus plane.
    /// </summary>
    public struct FocusPlane
    {
        IsarVector3 position;
        IsarVector3 normal;
        IsarVector3 velocity;
    }

    public struct FrameInfo
    {
        public readonly IsarXrPose pose;
        public readonly IsarTextureFormat format;

        /// <summary>
        /// near plane.
        /// </summary>
        public readonly float zNear;

        /// <summary>
        /// far plane.
        /// </summary>
        public readonly float zFar;

        /// <summary>
        /// A uint rather than a bool marks whether focusPlane holds data.
        /// </summary>
        public readonly uint hasFocusPlane;
        public readonly FocusPlane focusPlane;
    }
}
