namespace Calrinia.Stream.Client
{
    /// <summary>
    /// Holds the OpenXR side of the client; the desktop client streams without it.
    /// </summary>
    public class StreamOpenXRManager
    {
    }
}
