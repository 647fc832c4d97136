// Stands in for the engine's services: Debug (to standard output), Application (paths), Screen, FullScreenMode,
// Cursor, CursorLockMode, Camera, Renderer, BoxCollider.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>Writes each message as a line to standard output.</summary>
    public static class Debug
    {
        private static readonly object s_Gate = new object();

        private static void Write(string prefix, object message, string detail = null)
        {
            lock (s_Gate)
            {
                var w = Console.Out;
                w.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
                if (detail != null) w.WriteLine(detail);
                w.Flush();
            }
        }

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("[Warning] ", message);
        public static void LogError(object message) => Write("[Error] ", message);

        /// <summary>"[Exception] Type: message", then the exception with its stack trace.</summary>
        public static void LogException(Exception exception) =>
            Write("[Exception] ", exception == null ? "null" : $"{exception.GetType().Name}: {exception.Message}", exception?.ToString());
    }

    /// <summary>Application folders; the host may set the persistent one.</summary>
    public static class Application
    {
        private static string s_PersistentDataPath;

        /// <summary>~/.config/unity3d/DefaultCompany/Calrinia (created when read) unless set.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = s_PersistentDataPath ?? Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "DefaultCompany", "Calrinia");
                try { Directory.CreateDirectory(path); } catch (Exception) { }
                return path;
            }
            set => s_PersistentDataPath = value;
        }

        /// <summary>StreamingAssets beside the program.</summary>
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        internal static void Reset()
        {
            s_PersistentDataPath = null;
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    /// <summary>The window: 1920x1080 unless the host sets it; the full-screen mode as the program sets it.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        internal static void Reset()
        {
            width = 1920;
            height = 1080;
            fullScreenMode = FullScreenMode.FullScreenWindow;
        }
    }

    public enum CursorLockMode { None = 0, Locked = 1 }

    /// <summary>The mouse pointer's lock state and visibility, as the program sets them.</summary>
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;

        internal static void Reset()
        {
            lockState = CursorLockMode.None;
            visible = true;
        }
    }

    /// <summary>A perspective camera over the whole screen; draws nothing.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; } = 60f;
        public float nearClipPlane { get; } = 0.3f;
        public float farClipPlane { get; } = 1000f;

        /// <summary>The first enabled camera on an active object of the scene tagged "MainCamera", in creation order.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in Player.EnabledCameras())
                    if (c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        /// <summary>Pixels to 0..1 of the screen; z is kept.</summary>
        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);

        /// <summary>Horizontal field of view (degrees) for a vertical one and an aspect ratio.</summary>
        public static float VerticalToHorizontalFieldOfView(float verticalFieldOfView, float aspectRatio) =>
            2f * Mathf.Atan(Mathf.Tan(verticalFieldOfView * Mathf.Deg2Rad * 0.5f) * aspectRatio) * Mathf.Rad2Deg;
    }

    /// <summary>Draws nothing.</summary>
    public class Renderer : Component { }

    /// <summary>No physics; keeps its enabled flag.</summary>
    public class BoxCollider : Component
    {
        public bool enabled { get; set; } = true;
    }
}
