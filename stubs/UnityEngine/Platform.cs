// Stand-in for Unity's device and platform classes: Time, Input (touches, mouse, keys, set by the
// host frame by frame), Screen, Cursor, Application, PlayerPrefs (in memory for the run), Debug
// (prints to the console), SceneManager, Handheld and the Android bridge (no Java VM here). Only the
// members the scripts call, plus the host's setters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt;
            time += dt;
            timeSinceLevelLoad += dt;
        }
        internal static void Reset() { deltaTime = 0; time = 0; timeSinceLevelLoad = 0; frameCount = 0; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        static Touch[] touchList = new Touch[0];
        static readonly bool[] held = new bool[3], wasHeld = new bool[3];
        static Vector3 mouse, lastMouse;
        static readonly HashSet<string> keysDown = new HashSet<string>(), keysPressed = new HashSet<string>();
        static bool mouseDriven;

        // ---- the host's side: the device's state for the next frame
        /// <summary>The touches of the next frame; the mouse follows the first one, as on a phone.</summary>
        public static void SetTouches(params Touch[] touches)
        {
            touchList = touches ?? new Touch[0];
            mouseDriven = false;
            if (touchList.Length > 0)
            {
                var t = touchList[0];
                mouse = t.position;
                held[0] = t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled;
            }
            else held[0] = false;
        }
        /// <summary>The mouse of the next frame: which buttons are held and where it is.</summary>
        public static void SetMouse(Vector3 position, params int[] buttonsHeld)
        {
            mouseDriven = true;
            mouse = position;
            for (int i = 0; i < 3; i++) held[i] = buttonsHeld.Contains(i);
        }
        /// <summary>The key is pressed during the next frame only.</summary>
        public static void PressKey(string key) { keysPressed.Add(key); }

        internal static void BeginFrame()
        {
            keysDown.Clear();
            foreach (var k in keysPressed) keysDown.Add(k);
            keysPressed.Clear();
        }
        internal static void EndFrame()
        {
            for (int i = 0; i < 3; i++) wasHeld[i] = held[i];
            lastMouse = mouse;
            if (!mouseDriven)
            {
                // A finished touch leaves the screen; a touch that stays is stationary next frame.
                touchList = touchList.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                    .Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
            }
        }
        internal static void Reset()
        {
            touchList = new Touch[0];
            for (int i = 0; i < 3; i++) held[i] = wasHeld[i] = false;
            mouse = lastMouse = Vector3.zero;
            keysDown.Clear(); keysPressed.Clear();
        }

        // ---- what the scripts read
        public static int touchCount { get { return touchList.Length; } }
        public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
        public static Touch GetTouch(int index) { return touchList[index]; }
        public static Vector3 mousePosition { get { return mouse; } }
        public static bool GetMouseButtonDown(int button) { return held[button] && !wasHeld[button]; }
        public static bool GetMouseButtonUp(int button) { return !held[button] && wasHeld[button]; }
        public static bool GetKeyDown(string name) { return keysDown.Contains(name); }
        /// <summary>"Mouse X" and "Mouse Y" follow the mouse's movement this frame (0.1 per pixel).</summary>
        public static float GetAxis(string axisName)
        {
            if (axisName == "Mouse X") return (mouse.x - lastMouse.x) * 0.1f;
            if (axisName == "Mouse Y") return (mouse.y - lastMouse.y) * 0.1f;
            return 0;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        internal static void Reset() { width = 1080; height = 1920; sleepTimeout = SleepTimeout.SystemSetting; }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public static class Cursor
    {
        public static CursorLockMode lockState = CursorLockMode.None;
    }

    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        static string dataPath;
        /// <summary>A real writable folder; the host may point it elsewhere.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null) dataPath = Path.Combine(Path.GetTempPath(), "unity-persistent-data");
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set { dataPath = value; }
        }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isPlaying { get { return true; } }
        /// <summary>Set by Quit; the host's loop ends on it.</summary>
        public static bool quitRequested { get; private set; }
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            quitRequested = true;
        }
        internal static void Reset() { quitRequested = false; }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void DeleteAll() { values.Clear(); }
    }

    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// <summary>Where log lines go; the console unless the host points it elsewhere.</summary>
        public static TextWriter output = Console.Out;

        static void Write(LogType type, string text)
        {
            output.WriteLine((type == LogType.Log ? "" : "[" + type + "] ") + text);
        }
        public static void Log(object message) { Write(LogType.Log, message?.ToString() ?? "Null"); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message?.ToString() ?? "Null"); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, message?.ToString() ?? "Null"); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
    }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path)
        {
            Debug.Log("Handheld.PlayFullScreenMovie " + path);
            return true;
        }
    }

    public delegate void AndroidJavaRunnable();

    /// <summary>There is no Java VM here: static fields answer null and calls do nothing.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public T GetStatic<T>(string fieldName) { return default(T); }
        public void Call(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads the scene registered for this build index at the end of the current frame.</summary>
        public static void LoadScene(int sceneBuildIndex) { Engine.RequestScene(sceneBuildIndex); }
    }
}
