using System.Runtime.InteropServices;

namespace Calrinia.Stream
{
    /// <summary>
    /// One ICE (STUN or TURN) server, marshalled as an element of a struct array to the native
    /// library, e.g. url "stun:stun.l.google.com:19302".
    /// </summary>
    public struct IceServerSettings
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string url;
    }
}
