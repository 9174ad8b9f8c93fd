// Stand-in for UnityEngine's player services: Debug (to the console and Engine.Logged), Application (Quit ends the frame loop; persistentDataPath is a folder of this machine), Screen, Cursor, Resources.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("", message, false);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write("warning: ", message, false);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write("error: ", message, true);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Write("exception: ", exception, true);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        /// <summary>
        /// Does nothing here; in Unity it pauses the Editor.
        /// </summary>
        public static void Break() { }

        private static void Write(string level, object message, bool error)
        {
            var text = level + message;
            if (error) Console.Error.WriteLine(text);
            else if (Application.logToConsole) Console.WriteLine(text);
            Engine.Log(text, error);
        }
    }

    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        OSXPlayer = 1,
        LinuxPlayer = 13,
        WindowsEditor = 7,
        OSXEditor = 0,
        LinuxEditor = 16
    }

    public static class Application
    {
        public static bool logToConsole = true;
        private static string _persistentDataPath = Path.Combine(Path.GetTempPath(), "MasterplanHeist");

        public static string persistentDataPath
        {
            get => Directory.CreateDirectory(_persistentDataPath).FullName;
            set => _persistentDataPath = value;
        }
        public static string consoleLogPath => Path.Combine(persistentDataPath, "Player.log");
        public static string version { get; set; } = "1.0";
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() => Engine.QuitRequested = true;

        /// <summary>
        /// Does nothing, unlike Unity, which opens the address in the default browser or handler.
        /// </summary>
        public static void OpenURL(string url)
        {
        }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => $"{width} x {height}";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1920, height = 1080 },
            new Resolution { width = 2560, height = 1440 }
        };

        /// <summary>
        /// Width and height change at once here, while Unity applies a new resolution only when the
        /// current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Unloads nothing and returns a new operation; Unity frees unreferenced assets.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public class AsyncOperation : YieldInstruction
    {
    }
}
