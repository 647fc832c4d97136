using System;

namespace Microsoft.MixedReality.SampleQRCodes
{
    /// <summary>
    /// QRCode Event Args helper class, used in conjunction with event notifications.
    /// </summary>
    public static class QRCodeEventArgs
    {
        /// <summary>
        /// Helper function to create typed event args classes.
        /// </summary>
        public static QRCodeEventArgs<TData> Create<TData>(TData data)
        {
            // The type argument is inferred from the value passed, so callers can write
            // Create(data) without naming TData.
            return new QRCodeEventArgs<TData>(data);
        }
    }

    /// <summary>
    /// Base class for any QRCode instance event.
    /// </summary>
    [Serializable]
    public class QRCodeEventArgs<TData> : EventArgs
    {
        /// <summary>
        /// The QRCode data object associated with this event.
        /// </summary>
        public TData Data { get; private set; }

        /// <summary>
        /// Constructor of QRCodeEventArgs.
        /// </summary>
        public QRCodeEventArgs(TData data)
        {
            // Data is set only here, and its private setter keeps it fixed once the args object is
            // built.
            Data = data;
        }
    }
}
