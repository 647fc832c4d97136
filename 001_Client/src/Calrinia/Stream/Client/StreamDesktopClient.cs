/*
 * Adapts StreamClient to the StreamClientBase contract. SetInitializationData stores the
 * parameters, and StartConnection turns them into session settings and connects. Update ticks the
 * client once per call, and Stop ends the session. A flag set by the Connected event lets the
 * SessionEnded handler tell a failed attempt from a session that ran, before ConnectionTerminated
 * is raised.
 */
using System;
using Calrinia.Stream.Native;
using UnityEngine;

namespace Calrinia.Stream.Client
{
    /// <summary>
    /// The desktop client: hands the parameters to its <see cref="Client.StreamClient"/>, ticks it and
    /// reports the end of each session.
    /// </summary>
    public class StreamDesktopClient : StreamClientBase
    {
        public StreamClient StreamClient { get; } = new StreamClient();

        public event Action<SessionState> SessionStateChanged;

        private StreamClientParameters _parameters;
        /// <summary>
        /// Set by the Connected event and cleared at each session end, so each new session starts
        /// as not connected.
        /// </summary>
        private volatile bool _hasConnected;

        public StreamDesktopClient()
        {
            // Subscribed once for the object's lifetime; StreamClient is never replaced, so these
            // handlers cover every session.
            StreamClient.StateChanged += state => SessionStateChanged?.Invoke(state);
            StreamClient.Connected += () => _hasConnected = true;
            StreamClient.SessionEnded += StreamClient_SessionEnded;
        }

        private void StreamClient_SessionEnded()
        {
            // A session that ends before its first frame arrived leaves _hasConnected false, so
            // HasConnectionFailed becomes true.
            HasConnectionFailed = !_hasConnected;
            _hasConnected = false;
            OnConnectionTerminated();
        }

        public override void SetInitializationData(StreamClientParameters parameters)
        {
            _parameters = parameters;
        }

        public override void StartConnection(string ip, uint port, uint timeout)
        {
            // SetInitializationData must have run first, or _parameters is null and this line
            // throws.
            var iceServers = _parameters.IceServers?.ToArray() ?? new IceServerSettings[0];
            // Enum.Parse maps the codec by name and throws ArgumentException when CodecType has no
            // member of that name.
            StreamClient.SetSessionSettings(_parameters.DeviceName, Enum.Parse<CodecType>(_parameters.Codec.ToString()),
                (uint)iceServers.Length, iceServers, _parameters.BandwidthKbps, _parameters.ReceiveDepth,
                _parameters.PortRange ?? new PortRangeStruct(), _parameters.Signaling);
            StreamClient.InitiateConnection(ip, port, timeout);
        }

        /// <summary>
        /// Ticks the client and gives the texture it received.
        /// </summary>
        public Texture2D Update()
        {
            return StreamClient.Tick();
        }

        public void Stop()
        {
            StreamClient.EndCurrentSession();
        }
    }
}
