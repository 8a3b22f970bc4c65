using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GoogleARCore;
using ScriptLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// Reads the device's input as commands (the README's command list) and runs frames as it goes.
/// The tests drive the app through the same commands.
/// </summary>
public sealed class Host
{
    readonly TextWriter output;

    public Host(TextWriter output) { this.output = output; }

    public void Run(TextReader input)
    {
        string line;
        while (!Application.quitRequested && (line = input.ReadLine()) != null)
            if (!Execute(line)) break;
        if (Application.quitRequested) output.WriteLine("The app has quit.");
    }

    /// <summary>Runs one command; false on "quit".</summary>
    public bool Execute(string line)
    {
        var parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts[0].StartsWith("#")) return true;
        try
        {
            switch (parts[0])
            {
                case "quit": return false;
                case "frames": Engine.RunFrames(Int(parts[1])); break;
                case "tracking": Session.SetStatus(On(parts[1]) ? SessionStatus.Tracking : SessionStatus.LostTracking); break;
                case "plane": Session.AddPlane(new Vector3(F(parts[1]), F(parts[2]), F(parts[3])), F(parts[4]), F(parts[5])); break;
                case "camera":
                    var cam = Camera.main;
                    if (cam == null) { output.WriteLine("error: there is no main camera"); break; }
                    cam.transform.position = new Vector3(F(parts[1]), F(parts[2]), F(parts[3]));
                    cam.transform.rotation = Quaternion.Euler(F(parts[4]), F(parts[5]), F(parts[6]));
                    break;
                case "touch": Touch(F(parts[1]), F(parts[2])); break;
                case "drag": Drag(F(parts[1]), F(parts[2]), F(parts[3]), F(parts[4]), Int(parts[5])); break;
                case "pinch": Pinch(F(parts[1]), Int(parts[2])); break;
                case "mouse": Mouse(Int(parts[1]), F(parts[2]), F(parts[3]), F(parts[4]), F(parts[5]), Int(parts[6])); break;
                case "key": Input.PressKey(parts[1]); Engine.RunFrame(); break;
                case "click": Click(string.Join(" ", parts.Skip(1))); break;
                case "press":
                    int n = parts.Length;
                    Press(string.Join(" ", parts.Skip(1).Take(n - 6)), F(parts[n - 5]), F(parts[n - 4]), F(parts[n - 3]), F(parts[n - 2]), Int(parts[n - 1]));
                    break;
                case "set": SetMember(string.Join(" ", parts.Skip(1).Take(parts.Length - 3)), parts[parts.Length - 2], parts[parts.Length - 1]); break;
                case "permission": AndroidPermissionsManager.SetNextAnswer(parts[1] == "allow"); break;
                case "mic": Mic(string.Join(" ", parts.Skip(1))); break;
                case "scene": SceneManager.LoadScene(Int(parts[1])); break;
                case "inspect": Inspect(string.Join(" ", parts.Skip(1))); break;
                default: output.WriteLine("error: unknown command '" + parts[0] + "'"); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
        {
            output.WriteLine("error: bad arguments for '" + parts[0] + "'");
        }
        return true;
    }

    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
    static int Int(string s) { return int.Parse(s, CultureInfo.InvariantCulture); }
    static bool On(string s)
    {
        if (s == "on") return true;
        if (s == "off") return false;
        throw new FormatException();
    }

    static UnityEngine.Touch Finger(int id, float x, float y, TouchPhase phase, Vector2 delta = default(Vector2))
    {
        return new UnityEngine.Touch { fingerId = id, position = new Vector2(x, y), phase = phase, deltaPosition = delta };
    }

    /// <summary>One frame with the finger down, the next with it lifted.</summary>
    static void Touch(float x, float y)
    {
        Input.SetTouches(Finger(0, x, y, TouchPhase.Began));
        Engine.RunFrame();
        Input.SetTouches(Finger(0, x, y, TouchPhase.Ended));
        Engine.RunFrame();
        Input.SetTouches();
    }

    static void Drag(float x1, float y1, float x2, float y2, int frames)
    {
        Input.SetTouches(Finger(0, x1, y1, TouchPhase.Began));
        Engine.RunFrame();
        Vector2 last = new Vector2(x1, y1);
        for (int i = 1; i <= frames; i++)
        {
            var p = Vector2.Lerp(new Vector2(x1, y1), new Vector2(x2, y2), (float)i / frames);
            Input.SetTouches(Finger(0, p.x, p.y, TouchPhase.Moved, p - last));
            last = p;
            Engine.RunFrame();
        }
        Input.SetTouches(Finger(0, x2, y2, TouchPhase.Ended));
        Engine.RunFrame();
        Input.SetTouches();
    }

    /// <summary>Two fingers around the screen centre, 400 px apart, spread or closed by factor over frames.</summary>
    static void Pinch(float factor, int frames)
    {
        float cx = Screen.width / 2f, cy = Screen.height / 2f, half = 200;
        Input.SetTouches(Finger(0, cx - half, cy, TouchPhase.Began), Finger(1, cx + half, cy, TouchPhase.Began));
        Engine.RunFrame();
        float d = half;
        for (int i = 1; i <= frames; i++)
        {
            float nd = half * (float)Math.Pow(factor, (double)i / frames);
            Input.SetTouches(Finger(0, cx - nd, cy, TouchPhase.Moved, new Vector2(d - nd, 0)), Finger(1, cx + nd, cy, TouchPhase.Moved, new Vector2(nd - d, 0)));
            d = nd;
            Engine.RunFrame();
        }
        Input.SetTouches(Finger(0, cx - d, cy, TouchPhase.Ended), Finger(1, cx + d, cy, TouchPhase.Ended));
        Engine.RunFrame();
        Input.SetTouches();
    }

    /// <summary>Button held from x,y, moving dx,dy a frame for the frames given, then released.</summary>
    static void Mouse(int button, float x, float y, float dx, float dy, int frames)
    {
        var p = new Vector3(x, y, 0);
        for (int i = 0; i < frames; i++)
        {
            Input.SetMouse(p, button);
            Engine.RunFrame();
            p += new Vector3(dx, dy, 0);
        }
        Input.SetMouse(p);
        Engine.RunFrame();
    }

    static GameObject Find(string name)
    {
        return Engine.AllGameObjects().FirstOrDefault(g => g.name == name);
    }

    /// <summary>The components of the named object that take this pointer event (none when there is no such object).</summary>
    static T[] Handlers<T>(string name)
    {
        var go = Find(name);
        return go == null ? new T[0] : go.GetComponents<Component>().OfType<T>().ToArray();
    }

    /// <summary>Unity's UI gets no pointer events while there is no enabled EventSystem.</summary>
    bool Delivered(string command)
    {
        if (EventSystem.current != null) return true;
        output.WriteLine(command + " not delivered: no EventSystem is enabled");
        return false;
    }

    /// <summary>As the event system does, an exception from a handler is logged and the run goes on.</summary>
    static void Send(Action send)
    {
        try { send(); }
        catch (Exception e) { Debug.LogException(e); }
    }

    void Click(string name)
    {
        var targets = Handlers<IPointerClickHandler>(name);
        if (targets.Length == 0)
        {
            output.WriteLine("error: no Button or Toggle named '" + name + "'");
            return;
        }
        if (!Delivered("click")) return;
        var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
        Send(() => targets[0].OnPointerClick(data));
    }

    /// <summary>Pointer down on the object at x1,y1, a drag event each frame to x2,y2, then the pointer lifts.</summary>
    void Press(string name, float x1, float y1, float x2, float y2, int frames)
    {
        var down = Handlers<IPointerDownHandler>(name);
        var drag = Handlers<IDragHandler>(name);
        if (down.Length + drag.Length == 0)
        {
            output.WriteLine("error: no UI object named '" + name + "' that takes a press or drag");
            return;
        }
        if (!Delivered("press")) return;
        var data = new PointerEventData(EventSystem.current) { position = new Vector2(x1, y1) };
        Input.SetMouse(data.position, 0);
        foreach (var h in down) Send(() => h.OnPointerDown(data));
        Engine.RunFrame();
        for (int i = 1; i <= frames; i++)
        {
            data.position = Vector2.Lerp(new Vector2(x1, y1), new Vector2(x2, y2), (float)i / frames);
            Input.SetMouse(data.position, 0);
            foreach (var h in drag) Send(() => h.OnDrag(data));
            Engine.RunFrame();
        }
        Input.SetMouse(data.position);
        Engine.RunFrame();
    }

    /// <summary>Sets a public number or true/false field or property on the first component of the object that has it.</summary>
    void SetMember(string name, string member, string value)
    {
        var go = Find(name);
        if (go == null) { output.WriteLine("error: no object named '" + name + "'"); return; }
        foreach (var c in go.GetComponents<Component>())
        {
            var field = c.GetType().GetField(member, BindingFlags.Instance | BindingFlags.Public);
            var property = field == null ? c.GetType().GetProperty(member, BindingFlags.Instance | BindingFlags.Public) : null;
            var type = field != null ? field.FieldType : property != null && property.CanWrite ? property.PropertyType : null;
            if (type == null || !type.IsPrimitive) continue;
            var converted = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (field != null) field.SetValue(c, converted);
            else property.SetValue(c, converted);
            return;
        }
        output.WriteLine("error: '" + name + "' has no number or true/false field or property '" + member + "'");
    }

    void Mic(string file)
    {
        var wav = new AudioBuffer();
        if (!File.Exists(file) || wav.ReadWaveFile(file))
        {
            output.WriteLine("error: cannot read WAV file '" + file + "'");
            return;
        }
        wav.DownMixToMono();
        Microphone.SetSignal(wav.GetSamples(), wav.GetFrequency());
    }

    // ---------------------------------------------------------------- inspect

    void Inspect(string name)
    {
        var go = Find(name);
        if (go == null) { output.WriteLine("error: no object named '" + name + "'"); return; }
        var t = go.transform;
        output.WriteLine(go.name + ": active=" + go.activeSelf + " activeInHierarchy=" + go.activeInHierarchy
            + (t.parent != null ? " parent=" + t.parent.name : ""));
        output.WriteLine("  position=" + t.position + " rotation=" + t.eulerAngles + " scale=" + t.lossyScale);
        foreach (var c in go.GetComponents<Component>())
        {
            if (c.GetType() == typeof(Transform)) continue;
            output.WriteLine("  " + c.GetType().Name + (c is Behaviour b && !b.enabled ? " (disabled)" : ""));
            foreach (var member in Members(c))
                output.WriteLine("    " + member);
            if (c is Animator a)
                foreach (var p in a.Parameters()) output.WriteLine("    " + p.Key + " = " + Format(p.Value));
        }
    }

    static readonly Type[] baseTypes = { typeof(object), typeof(UnityEngine.Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

    static System.Collections.Generic.IEnumerable<string> Members(Component c)
    {
        for (var type = c.GetType(); !baseTypes.Contains(type); type = type.BaseType)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
            foreach (var f in type.GetFields(flags))
                yield return f.Name + " = " + Format(f.GetValue(c));
            foreach (var p in type.GetProperties(flags))
            {
                // Renderer.material would make a copy of the material just by being read.
                if (p.GetIndexParameters().Length > 0 || !p.CanRead || (c is Renderer && p.Name == "material")) continue;
                string value;
                try { value = Format(p.GetValue(c)); }
                catch (TargetInvocationException) { continue; }
                yield return p.Name + " = " + value;
            }
        }
    }

    static string Format(object v)
    {
        if (v is Texture2D t && t != null)
        {
            var raw = t.GetRawTextureData();
            return string.Format(CultureInfo.InvariantCulture, "{0} (Texture2D {1}x{2}, bytes mean {3:0.#} max {4})", t.name, t.width, t.height,
                raw.Length == 0 ? 0 : raw.Average(b => (double)b), raw.Length == 0 ? 0 : raw.Max());
        }
        if (v is Material m && m != null) return m.name + " (Material" + string.Concat(m.Properties().Select(p => ", " + p.Key + " = " + Format(p.Value))) + ")";
        if (v is UnityEngine.Object o) return o == null ? "null" : o.name + " (" + o.GetType().Name + ")";
        if (v == null) return "null";
        if (v is string s) return "\"" + s.Replace("\n", "\\n") + "\"";
        if (v is float f) return f.ToString("0.###", CultureInfo.InvariantCulture);
        if (v is double d) return d.ToString("0.###", CultureInfo.InvariantCulture);
        if (v is Delegate) return "delegate";
        if (v is IEnumerable e)
        {
            var items = e.Cast<object>().ToList();
            var shown = items.Take(8).Select(Format);
            return "[" + string.Join(", ", shown) + (items.Count > 8 ? ", ... (" + items.Count + ")" : "") + "]";
        }
        var type = v.GetType();
        // A struct without its own text, such as a particle: its public fields.
        if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.GetMethod("ToString", Type.EmptyTypes).DeclaringType == typeof(ValueType))
            return "{ " + string.Join(", ", type.GetFields(BindingFlags.Instance | BindingFlags.Public).Select(f => f.Name + " = " + Format(f.GetValue(v)))) + " }";
        return Convert.ToString(v, CultureInfo.InvariantCulture);
    }
}
