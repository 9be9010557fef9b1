// Stand-in for the game engine's Time, Input, Screen, Camera, Application, Debug and Resources, on the
// simulated frames of EngineLoop; the host sets the mouse and the data folder.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Input
    {
        private static bool mouseDown;

        public static Vector3 mousePosition { get; private set; }
        public static bool multiTouchEnabled { get; set; } = true;

        /// <summary>
        /// Only the left button (0) is tracked, so every other button reads as up, unlike the
        /// engine.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && mouseDown; }

        public static void SetMouse(Vector3 position, bool down)
        {
            mousePosition = position;
            mouseDown = down;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is a fixed 1080 by 1920 pixels, not the engine's real window size.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    // The one orthographic main camera, looking at the world's origin.
    public class Camera : Behaviour
    {
        /// <summary>
        /// Never null and attached to no GameObject, unlike the engine, which finds the enabled
        /// camera tagged MainCamera or gives null.
        /// </summary>
        public static Camera main { get; } = new Camera();

        public float orthographicSize { get; set; } = 5f;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var unit = 2f * orthographicSize / Screen.height;
            return new Vector3((position.x - Screen.width / 2f) * unit, (position.y - Screen.height / 2f) * unit, 0f);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var unit = 2f * orthographicSize / Screen.height;
            return new Vector3(position.x / unit + Screen.width / 2f, position.y / unit + Screen.height / 2f, 0f);
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath { get; set; } = ".";
        /// <summary>
        /// Fixed, where the engine gives the project's set version.
        /// </summary>
        public static string version { get { return "1.0"; } }

        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        internal static void log(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived != null) logMessageReceived(condition, stackTrace, type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Application.log(Convert.ToString(message), "", LogType.Log); }
        public static void LogError(object message) { Application.log(Convert.ToString(message), "", LogType.Error); }
        public static void LogException(Exception e) { Application.log(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception); }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        // A text asset is read from the file of that path (any extension) under the output's Resources folder;
        // anything else (prefab, sprite, sound) is a blank placeholder, as missing art would be.
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(TextAsset)) {
                var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
                var dir = Path.GetDirectoryName(full);
                var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault() : null;
                return file == null ? null : (T)(Object)new TextAsset { text = File.ReadAllText(file) };
            }
            if (typeof(T) == typeof(GameObject)) return (T)(Object)new GameObject(Path.GetFileName(path)) { blank = true, asset = true };
            var asset = (T)Activator.CreateInstance(typeof(T));
            asset.name = Path.GetFileName(path);
            return asset;
        }
    }
}
