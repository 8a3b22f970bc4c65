/*
 * Starts each test from a reset engine. Before loading the scene it clears static state the
 * scripts keep, sends the debug log to a per-test writer and points the persistent data path at a
 * unique temporary folder. It then registers and loads the scene and builds the command host.
 * Dispose resets the engine again, returns logging to the console and deletes the folder. Helpers
 * look up objects by name and read private fields through reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>Starts a scene as the example does, and drives it with the example's commands.</summary>
public abstract class SceneTest : IDisposable
{
    protected readonly StringWriter log = new StringWriter();
    readonly Host host;
    /// <summary>
    /// A fresh GUID per instance keeps each test's saved data apart from every other test's.
    /// </summary>
    readonly string dataPath = Path.Combine(Path.GetTempPath(), "scene-test-" + Guid.NewGuid().ToString("N"));

    protected SceneTest(int scene = 0, Action beforeLoad = null)
    {
        Engine.Reset();
        // Statics the scripts keep for the app's whole run: a new run starts without them.
        typeof(DebugTrackerDisplaySettings).GetField("start_index", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
        typeof(DebugTracker).GetProperty("theOne").SetValue(null, null);
        Debug.output = log;
        Application.persistentDataPath = dataPath;
        // beforeLoad runs after the log and data path are set but before the scene loads, so it
        // can change state that the scene reads at startup.
        beforeLoad?.Invoke();
        Scenes.Register();
        Engine.LoadScene(scene);
        host = new Host(log);
    }

    public void Dispose()
    {
        Engine.Reset();
        Debug.output = Console.Out;
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }

    protected string DataPath { get { return dataPath; } }

    protected void Run(params string[] commands)
    {
        foreach (var c in commands) host.Execute(c);
    }

    /// <summary>
    /// First throws if no object has the name. When names repeat, the first match wins.
    /// </summary>
    protected static GameObject Obj(string name) { return Engine.AllGameObjects().First(g => g.name == name); }
    protected static T Get<T>(string name) { return Obj(name).GetComponent<T>(); }
    protected static bool Shown(string name) { return Get<Animator>(name).GetBool("Shown"); }

    /// <summary>A private field's value.</summary>
    protected static T Field<T>(object target, string name)
    {
        // Walks up from the runtime type, because DeclaredOnly leaves out inherited fields. The
        // most derived declaration with the name wins.
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new MissingFieldException(name);
    }
}
