using System;

namespace Calrinia.Stream.Client
{
    /// <summary>
    /// Base of the stream clients that the <see cref="StreamClientManager"/> drives.
    /// </summary>
    public abstract class StreamClientBase
    {
        /// <summary>
        /// Raised when a session has ended, whether it failed or ran.
        /// </summary>
        public event EventHandler ConnectionTerminated;

        /// <summary>
        /// True when the last attempt ended without a successful connection.
        /// </summary>
        public bool HasConnectionFailed { get; protected set; }

        public abstract void SetInitializationData(StreamClientParameters parameters);

        public abstract void StartConnection(string ip, uint port, uint timeout);

        protected void OnConnectionTerminated()
        {
            ConnectionTerminated?.Invoke(this, EventArgs.Empty);
        }
    }
}
