/*
 * Serializes mouse state into byte messages and pushes them over a data channel described by the
 * static name, version and priority settings. SendDetectedMessage records whether mouse input is
 * enabled and sends a StateChanged message. PushMouseInput then sends DataUpdate messages, but
 * only after a detected message carrying true has gone out while connected. A remote channel is
 * accepted only if its version equals this one, and incoming data is only logged.
 */
using Calrinia.Stream.DataChannel;
using Calrinia.Stream.Native;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Simulation;

namespace Calrinia.Stream.Client.Extensions
{
    internal class MouseInputExtension : DataChannel.DataChannel
    {
        /// <summary>
        /// List of the different types of messages that can be sent and received.
        /// </summary>
        internal enum MessageType
        {
            /// <summary>
            /// Message sent when the simulation has detected the Mouse.
            /// </summary>
            StateChanged,
            /// <summary>
            /// Message sent on each frame update, holding the current mouse inputs.
            /// </summary>
            DataUpdate
        }

        /// <summary>
        /// These static settings are combined into the channel description in the constructor.
        /// </summary>
        private static string Name = "com.calrinia.mouse";
        private static IsarVersion Version = new IsarVersion(1, 0, 0);
        private static ChannelPriority Priority = ChannelPriority.Med;
        private static bool Reliable = false;
        private static bool RequiresLargeMessages = false;

        // Detected Mouse Input
        private bool _inputEnabled;

        public MouseInputExtension()
        {
            Description = new DataChannelDescription(Name, Version, Priority, Reliable, RequiresLargeMessages);
        }

        protected override void OnDataReceived(byte[] data)
        {
            // Received bytes are not parsed.
            Debug.Log($"[MouseInputExtension]: Received data!");
        }

        protected override void OnConnectedChanged(bool connected)
        {
            base.OnConnectedChanged(connected);
        }

        /// <summary>
        /// Send a detected/not detected message
        /// </summary>
        internal void SendDetectedMessage(bool detected)
        {
            // While disconnected, nothing is sent and _inputEnabled keeps its previous value.
            if (!IsConnected)
                return;

            // This flag gates PushMouseInput, so a false message stops later mouse updates from
            // being sent.
            _inputEnabled = detected;

            List<byte> newData = new List<byte>();
            // The enum is cast to int, so StateChanged is written as a 4-byte value 0 followed by
            // a 1-byte bool flag, 5 bytes in all, in the machine's byte order.
            byte[] messageType = BitConverter.GetBytes((int)MessageType.StateChanged);
            newData.AddRange(messageType);
            byte[] detectedFlag = BitConverter.GetBytes(detected);
            newData.AddRange(detectedFlag);

            PushData(newData.ToArray());
        }

        /// <summary>
        /// Send the current mouse state.
        /// </summary>
        internal void PushMouseInput(MouseState state)
        {
            // Updates are dropped until a detected message with true has been sent while
            // connected.
            if (!IsConnected || !_inputEnabled)
                return;

            List<byte> newData = new List<byte>();
            // The layout is the int type 1, ushort buttons, float position x and y, float delta x
            // and y, ushort click count, and float scroll x and y, which gives 4+2+8+8+2+8 = 32
            // bytes.
            byte[] messageType = BitConverter.GetBytes((int)MessageType.DataUpdate);
            newData.AddRange(messageType);

            // Buttons state
            byte[] buttons = BitConverter.GetBytes(state.buttons);
            newData.AddRange(buttons);

            // Position
            byte[] xAxis = BitConverter.GetBytes(state.position.x);
            newData.AddRange(xAxis);
            byte[] yAxis = BitConverter.GetBytes(state.position.y);
            newData.AddRange(yAxis);

            // Velocity
            byte[] xDelta = BitConverter.GetBytes(state.delta.x);
            newData.AddRange(xDelta);
            byte[] yDelta = BitConverter.GetBytes(state.delta.y);
            newData.AddRange(yDelta);

            // Click Count
            byte[] clickCount = BitConverter.GetBytes(state.clickCount);
            newData.AddRange(clickCount);

            // Wheel
            byte[] xWheel = BitConverter.GetBytes(state.scroll.x);
            newData.AddRange(xWheel);
            byte[] yWheel = BitConverter.GetBytes(state.scroll.y);
            newData.AddRange(yWheel);

            PushData(newData.ToArray());
        }
        protected override bool IsRemoteSupported(DataChannelDescription remoteDescription)
        {
            // Compatibility is decided only by comparing the remote version with == against 1.0.0.
            return remoteDescription.Version == Description.Version;
        }
    }
}
