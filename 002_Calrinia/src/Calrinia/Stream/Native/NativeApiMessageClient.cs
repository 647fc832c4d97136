/*
 * Declares the camera-capture callback type that ClientApi registers and unregisters; enabled
 * arrives as an Int32.
 */
using System;

namespace Calrinia.Stream.Native
{
    internal delegate void IsarCameraCaptureEnabledCallback(Int32 enabled,
        CameraConfiguration cameraConfiguration, IsarGraphicsApiConfig gfxConfig, IntPtr userData);
}
