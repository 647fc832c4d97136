using Calrinia.Stream.Client.Extensions;
using Calrinia.Stream.Native;
using Calrinia.Stream.Native.Input;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Simulation;

namespace Calrinia.Stream.Client.Simulation
{
    /// <summary>
    /// Selects whether the simulated controllers' rotation follows user input, the full camera
    /// orientation, or only the camera's rotation about Y.
    /// </summary>
    public enum ControllerRotationMode
    {
        /// <summary>
        /// The rotation of the left and right controllers can be user controlled.
        /// </summary>
        UserControl,
        /// <summary>
        /// The rotation of the left and right controllers is fixed to the orientation of the main camera.
        /// </summary>
        FaceCamera,
        /// <summary>
        /// The rotation of the left and right controllers is fixed to the orientation of the main camera on rotation around the Y axis.
        /// </summary>
        CameraAligned
    }
}
