using System;

namespace Calrinia.Stream.Native.Input
{
    /// <summary>
    /// The 26 joint poses of one hand held by value, laid out like the native array of IsarJointPose,
    /// so the struct stays blittable. Indexed by <see cref="IsarHandJointKind"/> as int.
    /// </summary>
    public unsafe struct JointPoseArray
    {
        private const int JointCount = 26;

        // An IsarJointPose is nine four-byte values: orientation (4), position (3), radius, accuracy.
        private const int ValuesPerJoint = 9;

        private fixed float _values[JointCount * ValuesPerJoint];

        public IsarJointPose this[int index]
        {
            get
            {
                CheckIndex(index);
                fixed (float* values = _values)
                {
                    return ((IsarJointPose*)values)[index];
                }
            }
            set
            {
                CheckIndex(index);
                fixed (float* values = _values)
                {
                    ((IsarJointPose*)values)[index] = value;
                }
            }
        }

        private static void CheckIndex(int index)
        {
            if ((uint)index >= JointCount)
            {
                throw new IndexOutOfRangeException($"Joint index {index} is outside 0..{JointCount - 1}.");
            }
        }
    }
}
