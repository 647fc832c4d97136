// Stands in for the toolkit's input parts (MixedReality.Toolkit.Input, MixedReality.Toolkit.Input.Simulation):
// interactor and hand visualizer components, and the input simulation's modes, settings and controller state.
using System;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

namespace MixedReality.Toolkit.Input
{
    public class PokeInteractor : XRBaseInteractor
    {
    }

    public class RiggedHandMeshVisualizer : MonoBehaviour
    {
    }
}

namespace MixedReality.Toolkit.Input.Simulation
{
    public enum ControllerSimulationMode
    {
        Disabled = 0,
        None = Disabled,
        HandJointSimulation,
        MotionController
    }

    [Serializable]
    public class ControllerSimulationSettings
    {
        [SerializeField]
        private ControllerSimulationMode simulationMode = ControllerSimulationMode.Disabled;

        public ControllerSimulationMode SimulationMode { get => simulationMode; set => simulationMode = value; }
    }

    [Serializable]
    public class CameraSimulationSettings
    {
        [SerializeField]
        private bool simulationEnabled;

        public bool SimulationEnabled { get => simulationEnabled; set => simulationEnabled = value; }
    }

    /// <summary>The state of a simulated controller: each field feeds the device control of the same name.</summary>
    public struct MRTKSimulatedControllerState
    {
        public Vector2 primary2DAxis;
        public float trigger;
        public float grip;
        public Vector2 secondary2DAxis;
        public ushort buttons;
        public float batteryLevel;
        public int trackingState;
        public bool isTracked;
        public Vector3 devicePosition;
        public Quaternion deviceRotation;
        public Vector3 pointerPosition;
        public Quaternion pointerRotation;
    }
}
