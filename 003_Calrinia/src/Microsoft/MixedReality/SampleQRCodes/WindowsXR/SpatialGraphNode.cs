/*
 * Holds a Guid-identified node; FromStaticNodeId always returns null, and TryLocate always fails,
 * reporting an identity pose.
 */
using System;
using UnityEngine;

namespace Microsoft.MixedReality.SampleQRCodes.WindowsXR
{
    internal class SpatialGraphNode
    {
        public Guid Id { get; private set; }

        public static SpatialGraphNode FromStaticNodeId(Guid id)
        {
            return null;
        }

        public bool TryLocate(out Pose pose)
        {
            pose = Pose.identity;
            return false;
        }
    }
}
