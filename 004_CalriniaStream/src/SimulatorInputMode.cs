/*
 * Flags enum naming which input sources are simulated, with power-of-two values so several can be
 * combined.
 */
using Calrinia.Stream.Client.Extensions;
using Calrinia.Stream.DataChannel;
using Calrinia.Stream.Native;
using System;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Inputs;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Simulation;
using Unity.XR.Oculus;
using UnityEngine.SpatialTracking;
using HL.Client.Unity.Plugin.HAND;
using UnityEngine.XR.Hands.Processing;
using UnityEngine.XR.Hands;
using MixedReality.Toolkit.Input;
using ISAR_CS_wrapper;
using NLog;
using UnityEngine.EventSystems;
using Microsoft.MixedReality.Toolkit.Physics;
using UnityEngine.InputSystem.LowLevel;

namespace Calrinia.Stream
{
    /// <summary>
    /// HMD | Mouse gives 5. Because None is 0, HasFlag(None) is true for every value, so a test for
    /// a source needs a bitwise AND with a nonzero member.
    /// </summary>
    [Flags]
    internal enum SimulatorInputMode
    {
        None = 0,
        HMD = 1,
        HandsAndController = 2,
        Mouse = 4
    }
}
