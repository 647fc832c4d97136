using System;

namespace Calrinia.Stream.Native
{
    /// <summary>
    /// Handle of a native connection: one pointer, so the struct is blittable. Native calls take it
    /// by value, or by ref when the native side writes it (create) or clears it (destroy).
    /// </summary>
    public struct IsarHandle
    {
        private IntPtr _handle;

        /// <summary>
        /// True while no native connection is behind the handle.
        /// </summary>
        public bool IsInvalid => _handle == IntPtr.Zero;

        /// <summary>
        /// Forgets the pointer. The native connection itself is freed by DestroyConnection.
        /// </summary>
        public void Dispose()
        {
            _handle = IntPtr.Zero;
        }
    }
}
