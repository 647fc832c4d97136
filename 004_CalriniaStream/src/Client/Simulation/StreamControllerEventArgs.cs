/*
 * Bundles an input event type with the controller it concerns, so both travel together as a single
 * value.
 */
using Calrinia.Stream.Native.Input;

namespace Calrinia.Stream.Client.Simulation
{
    internal struct StreamControllerEventArgs
    {
        internal IsarInputType eventType;
        internal StreamController controller;

        public StreamControllerEventArgs(IsarInputType eventType, StreamController controller)
        {
            this.eventType = eventType;
            this.controller = controller;
        }
    }
}
