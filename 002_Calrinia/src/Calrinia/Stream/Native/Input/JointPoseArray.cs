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
                fixed (float* values = _values)
                {
                    return ((IsarJointPose*)values)[index];
                }
            }
            set
            {
                fixed (float* values = _values)
                {
                    ((IsarJointPose*)values)[index] = value;
                }
            }
        }
    }
}
