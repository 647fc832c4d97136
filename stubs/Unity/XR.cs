// Stands in for the engine's UnityEngine.XR node names (XRNode), with the engine's values.
namespace UnityEngine.XR
{
    public enum XRNode
    {
        LeftHand = 4,
        RightHand = 5,
    }
}
