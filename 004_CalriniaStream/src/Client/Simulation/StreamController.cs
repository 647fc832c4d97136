using MixedReality.Toolkit;
using MixedReality.Toolkit.Input.Simulation;

namespace Calrinia.Stream.Client.Simulation
{
    /// <summary>
    /// One simulated hand: its side, the input device that carries its pose and buttons, and the
    /// state last given to that device.
    /// </summary>
    public class StreamController
    {
        public Handedness Handedness { get; }

        public StreamSimulatedController simulatedController;
        public MRTKSimulatedControllerState simulatedControllerState;

        public StreamController(Handedness handedness, StreamSimulatedController simulatedController)
        {
            Handedness = handedness;
            this.simulatedController = simulatedController;
        }
    }
}
