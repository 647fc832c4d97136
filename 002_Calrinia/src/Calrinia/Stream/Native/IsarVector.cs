/*
 * Blittable float structs whose fields are laid out in the order the native side expects, so they
 * can be copied to and from native memory as they are.
 */
namespace Calrinia.Stream.Native
{
    /// <summary>
    /// Plain float vectors and quaternion with the native field order.
    /// </summary>
    public struct IsarVector2
    {
        public float X;
        public float Y;
    }

    /// <summary>
    /// IsarVector3 has a constructor; IsarVector2 has none, so its fields are set one by one or
    /// stay zero.
    /// </summary>
    public struct IsarVector3
    {
        public float X;
        public float Y;
        public float Z;

        public IsarVector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct IsarQuaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        /// <summary>
        /// W is the last argument and field, so an identity rotation is (0, 0, 0, 1).
        /// </summary>
        public IsarQuaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }
}
