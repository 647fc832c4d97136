using System.Runtime.InteropServices;

namespace Calrinia.Stream.Native.Input
{
    /// <summary>
    /// The native union of the per-event input structs: all five start at offset 0, and
    /// <see cref="IsarSpatialInput.type"/> tells which one is meant.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct IsarSpatialInputData
    {
        [FieldOffset(0)] public IsarSpatialInputDataInteractionSourceDetected interactionSourceDetected;
        [FieldOffset(0)] public IsarSpatialInputDataInteractionSourceLost interactionSourceLost;
        [FieldOffset(0)] public IsarSpatialInputDataInteractionSourcePressed interactionSourcePressed;
        [FieldOffset(0)] public IsarSpatialInputDataInteractionSourceUpdated interactionSourceUpdated;
        [FieldOffset(0)] public IsarSpatialInputDataInteractionSourceReleased interactionSourceReleased;
    }
}
