/*
 * Forwards every call and event to one StreamSessionManager it owns, so callers never reach the
 * manager directly. The events pass add and remove straight to the manager's events, so handlers
 * are attached to the manager itself. Tick advances the session and hands back only the texture
 * from the manager's tick result.
 */
using Calrinia.Stream.Native.Input;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calrinia.Stream.Client
{
    /// <summary>
    /// Public face of a <see cref="StreamSessionManager"/>.
    /// </summary>
    public class StreamClient
    {
        /// <summary>
        /// Readonly and created with the client, so handlers attached through the events below stay
        /// valid across sessions.
        /// </summary>
        private readonly StreamSessionManager _session = new StreamSessionManager();

        public SessionState State => _session.State;

        public List<DataChannel.DataChannel> DataChannels => _session.DataChannels;

        /// <summary>
        /// Raised when the first frame of a session arrived.
        /// </summary>
        public event Action Connected
        {
            add { _session.ConnectionEstablished += value; }
            remove { _session.ConnectionEstablished -= value; }
        }

        public event Action SessionEnded
        {
            add { _session.SessionEnded += value; }
            remove { _session.SessionEnded -= value; }
        }

        public event Action<SessionState> StateChanged
        {
            add { _session.StateChanged += value; }
            remove { _session.StateChanged -= value; }
        }

        /// <summary>
        /// Internal, so only code in this assembly pushes controller input; it goes to the session
        /// unchanged.
        /// </summary>
        internal void OnControllerDataChanged(StreamControllerEventArguments args)
        {
            _session.OnControllerDataUpdated(args);
        }

        /// <summary>
        /// Moves the session on and gives the texture it received.
        /// </summary>
        public Texture2D Tick()
        {
            return _session.Tick().receivedTexture;
        }

        /// <summary>
        /// The ICE server count travels separately from the array; StreamDesktopClient sets it to
        /// the array's length.
        /// </summary>
        internal void SetSessionSettings(string friendlyName, CodecType codecPreference, uint numIceServers, IceServerSettings[] iceServers,
            uint bitrate, bool depthEnabled, Native.PortRangeStruct portRange, Native.Signaling.Signaling signaling)
        {
            _session.SetSessionSettings(friendlyName, codecPreference, numIceServers, iceServers, bitrate, depthEnabled, portRange, signaling);
        }

        /// <summary>
        /// StreamDesktopClient calls this right after SetSessionSettings, so the session is set up
        /// before it connects.
        /// </summary>
        public void InitiateConnection(string ipAddress, uint port, uint timeout)
        {
            _session.InitiateConnection(ipAddress, port, timeout);
        }

        public void EndCurrentSession()
        {
            _session.EndCurrentSession();
        }
    }
}
