// Stands in for the toolkit's hand tracking (MixedReality.Toolkit, MixedReality.Toolkit.Subsystems):
// handedness, the hand joints and their poses, and the hands aggregator, whose joints are made here from
// the pose of the simulated controller of that hand.
using System.Linq;
using MixedReality.Toolkit.Subsystems;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Simulation;

namespace MixedReality.Toolkit
{
    public enum Handedness
    {
        Left = 1,
        Right = 2
    }

    public static class HandednessExtensions
    {
        public static XRNode? ToXRNode(this Handedness hand)
        {
            return hand switch
            {
                Handedness.Left => XRNode.LeftHand,
                Handedness.Right => XRNode.RightHand,
                _ => null
            };
        }
    }

    public enum TrackedHandJoint
    {
        Palm,
        Wrist,
        ThumbMetacarpal,
        ThumbProximal,
        ThumbDistal,
        ThumbTip,
        IndexMetacarpal,
        IndexProximal,
        IndexIntermediate,
        IndexDistal,
        IndexTip,
        MiddleMetacarpal,
        MiddleProximal,
        MiddleIntermediate,
        MiddleDistal,
        MiddleTip,
        RingMetacarpal,
        RingProximal,
        RingIntermediate,
        RingDistal,
        RingTip,
        LittleMetacarpal,
        LittleProximal,
        LittleIntermediate,
        LittleDistal,
        LittleTip,
        TotalCount
    }

    public struct HandJointPose
    {
        public HandJointPose(Vector3 position, Quaternion rotation, float radius)
        {
            Position = position;
            Rotation = rotation;
            Radius = radius;
        }

        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; }
        public float Radius { get; set; }
        public Pose Pose => new Pose(Position, Rotation);
    }

    public static class XRSubsystemHelpers
    {
        /// <summary>
        /// This stub always gives the same simulated aggregator and never null, whereas MRTK3 gives
        /// the first running hands aggregator subsystem here, or null when none is running.
        /// </summary>
        public static IHandsAggregatorSubsystem HandsAggregator { get; } = new SimulatedHandsAggregator();
    }

    /// <summary>An open hand around the pose of the simulated controller named for that side (offsets in metres).</summary>
    internal sealed class SimulatedHandsAggregator : IHandsAggregatorSubsystem
    {
        private static readonly Vector3[] RightHandOffsets =
        {
            new Vector3(0, 0, 0),                                                                // palm
            new Vector3(0, -0.01f, -0.07f),                                                      // wrist
            new Vector3(-0.02f, -0.01f, -0.05f), new Vector3(-0.04f, 0, -0.02f), new Vector3(-0.055f, 0, 0.01f), new Vector3(-0.065f, 0, 0.035f),
            new Vector3(-0.01f, 0, -0.05f), new Vector3(-0.02f, 0, 0.03f), new Vector3(-0.022f, 0, 0.07f), new Vector3(-0.023f, 0, 0.095f), new Vector3(-0.024f, 0, 0.115f),
            new Vector3(0, 0, -0.05f), new Vector3(0, 0, 0.035f), new Vector3(0, 0, 0.08f), new Vector3(0, 0, 0.107f), new Vector3(0, 0, 0.127f),
            new Vector3(0.01f, 0, -0.05f), new Vector3(0.019f, 0, 0.03f), new Vector3(0.021f, 0, 0.072f), new Vector3(0.022f, 0, 0.098f), new Vector3(0.023f, 0, 0.118f),
            new Vector3(0.02f, -0.005f, -0.05f), new Vector3(0.036f, -0.005f, 0.02f), new Vector3(0.04f, -0.005f, 0.05f), new Vector3(0.042f, -0.005f, 0.068f), new Vector3(0.043f, -0.005f, 0.085f),
        };

        public bool TryGetJoint(TrackedHandJoint joint, XRNode hand, out HandJointPose jointPose)
        {
            jointPose = default;
            string side = hand == XRNode.LeftHand ? "left" : hand == XRNode.RightHand ? "right" : null;
            var controller = side == null ? null : InputSystem.devices.OfType<XRSimulatedController>()
                .LastOrDefault(d => d.name != null && d.name.ToLowerInvariant().Contains(side));
            if (controller == null || joint < TrackedHandJoint.Palm || joint >= TrackedHandJoint.TotalCount)
            {
                return false;
            }
            // Unlike MRTK3, which takes joint poses from the hand data it aggregates, each joint
            // here is a fixed offset turned by the controller's rotation, takes that same rotation
            // and gets a fixed radius; for the left hand x is mirrored, so IndexTip (-0.024, 0,
            // 0.115) becomes (0.024, 0, 0.115).
            Vector3 offset = RightHandOffsets[(int)joint];
            if (hand == XRNode.LeftHand)
            {
                offset.x = -offset.x;
            }
            Quaternion rotation = controller.deviceRotation.value;
            bool isTip = joint.ToString().EndsWith("Tip");
            jointPose = new HandJointPose(controller.devicePosition.value + rotation * offset, rotation, isTip ? 0.008f : 0.01f);
            return true;
        }
    }
}

namespace MixedReality.Toolkit.Subsystems
{
    public interface IHandsAggregatorSubsystem
    {
        bool TryGetJoint(TrackedHandJoint joint, XRNode hand, out HandJointPose jointPose);
    }
}
