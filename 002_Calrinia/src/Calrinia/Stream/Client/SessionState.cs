namespace Calrinia.Stream.Client
{
    public enum SessionState
    {
        /// <summary>
        /// Fresh start, default state of class. Used to enter <see cref="Initializing"/>.
        /// </summary>
        Created,

        /// <summary>
        /// Entered by <see cref="StreamSessionManager.InitiateConnection(string, uint, uint)"/>.
        /// Moves on to <see cref="Initialized"/> with the next tick.
        /// </summary>
        Initializing,

        /// <summary>
        /// Creates the native session by <see cref="StreamSessionManager.CreateSession"/> and initializes the data channels.
        /// </summary>
        Initialized,

        /// <summary>
        /// Opens the native connection.
        /// </summary>
        SettingUpConnection,

        /// <summary>
        /// The connection timer runs while in this state.
        /// </summary>
        Connecting,

        Running,

        /// <summary>
        /// Closes the native connection, and teardown follows on the next tick.
        /// </summary>
        Stopping,

        Stopped,

        /// <summary>
        /// Re-entering this state runs Initialize and returns to Created.
        /// </summary>
        Disposed,
    }
}
