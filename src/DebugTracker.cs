/*
 * Collects named debug values, counted events and frame-rate statistics in one lazily created
 * tracker and renders them as colored rich-text strings into every registered DebugTrackerDisplay.
 * Callers use the static methods, most of which are compiled out unless DEBUG_TRACKER_ENABLE is
 * defined. Each change records the current frame, so its line flashes and fades back to its normal
 * color, and sets a dirty flag. Start must run before Update, which must then be driven each
 * frame. Update samples FPS, marks values dirty on a timer so fades advance, and calls
 * UpdateDisplay when any flag is set; UpdateDisplay rebuilds only the dirty sections.
 */
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;
using UnityEngine.UI;

using ScriptLib;
using Debug = UnityEngine.Debug;

public class DebugTracker {
  /// <summary>
  /// Only the first constructed instance is stored here; every static entry point constructs one on
  /// demand while it is null.
  /// </summary>
  public static DebugTracker theOne {get;protected set;}

  /// <summary>
  /// Calls to this method, and to every other method carrying this attribute, are removed at
  /// compile time, argument evaluation included, wherever DEBUG_TRACKER_ENABLE is not defined.
  /// </summary>
  [Conditional("DEBUG_TRACKER_ENABLE")]
  public static void Event(string username, string eventname, string text = "", bool merge = true) {
    if(theOne == null) new DebugTracker();

    // The key and the displayed name combine user and event, e.g. user "net" and event "drop" give
    // "net.drop".
    eventname = username + "." + eventname;

    // With merge, repeats of the same name reuse one log entry; without merge each call appends a
    // new entry.
    var vs = theOne.GetEvent(eventname, merge);
    theOne.events_updated = true;

    // value counts occurrences, so a merged event shows how often it fired; a fresh entry starts
    // at 0 and shows 1.
    vs.value++;

    // Recording the frame restarts the flash fade computed in GenerateValueText.
    vs.framecount = frameCount;
    vs.text = text;
  }

  #region "Numeric Values"
  [Conditional("DEBUG_TRACKER_ENABLE")]
  public static void SetValue(string username, string valuename, double value = 0.0, FlashMode force_flash = FlashMode.Auto) {
    if(theOne == null) new DebugTracker();

    // GetValue creates the entry if it is missing, so the name appears even when the call returns
    // early below.
    var v = theOne.GetValue(username, valuename);
    // An unchanged value requests no redraw unless Force is passed; the comparison is exact double
    // equality.
    if(v.value == value && force_flash != FlashMode.Force) return;

    theOne.values_updated = true;

    v.value = value;
    // Disabled stores the new value without restarting the flash.
    if(force_flash != FlashMode.Disabled) v.framecount = frameCount;
  }

  [Conditional("DEBUG_TRACKER_ENABLE")]
  public static void SetValue(string username, string valuename, bool value, FlashMode force_flash = FlashMode.Auto) {
    // Booleans are shown as 1 or 0.
    SetValue(username, valuename, value ? 1.0 : 0.0, force_flash);
  }

  [Conditional("DEBUG_TRACKER_ENABLE")]
  public static void SetValue(string username, string valuename, double value, string text, FlashMode force_flash = FlashMode.Auto) {
    if(theOne == null) new DebugTracker();

    var v = theOne.GetValue(username, valuename);
    // The entry counts as unchanged only when both the number and the text match.
    if(v.value == value && v.text == text && force_flash != FlashMode.Force) return;

    theOne.values_updated = true;

    v.value = value;
    v.text = text;
    if(force_flash != FlashMode.Disabled) v.framecount = frameCount;
  }

  [Conditional("DEBUG_TRACKER_ENABLE")]
  public static void SetValueText(string username, string valuename, string text, FlashMode force_flash = FlashMode.Auto) {
    if(theOne == null) new DebugTracker();

    var v = theOne.GetValue(username, valuename);
    if(v.text == text && force_flash != FlashMode.Force) return;

    theOne.values_updated = true;

    v.text = text;
    if(force_flash != FlashMode.Disabled) v.framecount = frameCount;
  }

  [Conditional("DEBUG_TRACKER_ENABLE")]
  public static void SetValueFormat(string username, string valuename, string format, FlashMode force_flash = FlashMode.Auto) {
    if(theOne == null) new DebugTracker();

    var v = theOne.GetValue(username, valuename);
    if(v.format == format && force_flash != FlashMode.Force) return;

    theOne.values_updated = true;

    v.format = format;
    if(force_flash != FlashMode.Disabled) v.framecount = frameCount;
  }

  [Conditional("DEBUG_TRACKER_ENABLE")]
  public static void SetValueColorToDefault(string username, string valuename, bool enableFlash = true) {
    if(theOne == null) new DebugTracker();
    // With flashing off, the flash color equals the normal color, so a change shows no highlight.
    SetValueColorDirect(username, valuename, theOne.valueNormalColor, enableFlash ? theOne.valueFlashColor : theOne.valueNormalColor);
  }

  [Conditional("DEBUG_TRACKER_ENABLE")]
  public static void SetValueColor(string username, string valuename, Color32 color, byte alpha, bool enableFlash = true) {
    if(theOne == null) new DebugTracker();
    // Keeps the color's RGB but replaces its alpha.
    SetValueColorDirect(username, valuename, new Color32(color.r, color.g, color.b, alpha), enableFlash);
  }

  [Conditional("DEBUG_TRACKER_ENABLE")]
  public static void SetValueColor(string username, string valuename, Color32 color, bool enableFlash = true) {
    if(theOne == null) new DebugTracker();
    SetValueColorDirect(username, valuename, color, enableFlash);
  }

  [Conditional("DEBUG_TRACKER_ENABLE")]
  public static void SetValueColorDirect(string username, string valuename, Color32 color, bool enableFlash = true) {
    if(theOne == null) new DebugTracker();

    var v = theOne.GetValue(username, valuename);

    // Color changes set no dirty flag, so they appear at the next timed refresh or the next other
    // change.
    v.color = color;
    // The flash color is the color moved 85% toward opaque white; Color32.Lerp truncates, so a
    // 0x80 channel becomes 128 + 127 × 0.85 ≈ 235.
    v.flashColor = enableFlash ? Color32.Lerp(v.color, new Color32(0xff, 0xff, 0xff, 255), 0.85f) : v.color;
  }

  [Conditional("DEBUG_TRACKER_ENABLE")]
  public static void SetValueColorDirect(string username, string valuename, Color32 color, Color32 flashColor) {
    if(theOne == null) new DebugTracker();

    var v = theOne.GetValue(username, valuename);

    v.color = color;
    v.flashColor = flashColor;
  }

  [Conditional("DEBUG_TRACKER_ENABLE")]
  public static void AddValue(string username, string valuename, double value = 1) {
    if(theOne == null) new DebugTracker();

    var v = theOne.GetValue(username, valuename);
    // The lookup above runs first, so adding 0 still creates the entry but changes nothing and
    // requests no redraw.
    if(value == 0.0) return;

    theOne.values_updated = true;

    v.value += value;
    // Any nonzero addition flashes; this method takes no FlashMode.
    v.framecount = DebugTracker.frameCount;
  }
  #endregion

  public static void AddDisplay(DebugTrackerDisplay dtd) {
    if(theOne == null) new DebugTracker();

    // Removing any earlier registration first keeps each display in the list only once.
    theOne.debugDisplay.RemoveAll(s=>s == dtd);
    theOne.debugDisplay.Add(dtd);

    // All sections are marked dirty so the newly added display is filled on the next
    // UpdateDisplay.
    theOne.fps_updated = true;
    theOne.values_updated = true;
    theOne.events_updated = true;
  }

  public static void RemoveDisplay(DebugTrackerDisplay dtd) {
    if(theOne == null) new DebugTracker();

    theOne.debugDisplay.RemoveAll(s=>s == dtd);
  }

  [Conditional("DEBUG_TRACKER_ENABLE")]
  public static void RemoveValue(string username, string valuename) {
    if(theOne == null) new DebugTracker();

    Values vs = null;
    theOne.user_values.TryGetValue(username, out vs);

    // An unknown user or value is ignored; removing a user's last value leaves an empty container
    // that produces no lines.
    if(vs == null) return;

    Values.Value v = null;
    vs.values.TryGetValue(valuename, out v);

    if(v != null) {
      vs.values.Remove(valuename);
      theOne.values_updated = true;
    }
  }

  #region "Event functions"
  /// <summary>
  /// Drops the oldest entries once the log exceeds maxEventLog and forgets their names in
  /// event_indices, so a later merged call with that name starts a fresh entry instead of indexing
  /// a removed slot.
  /// </summary>
  void FlushEvents() {
    if(events.Count > maxEventLog) {
      int count = events.Count - maxEventLog;
      // Walks the entries about to be removed from the last one down to index 0; e.g. 23 entries
      // with a limit of 20 visits indices 2, 1 and 0.
      while(count-- != 0) {
        if(event_indices.ContainsKey(events[count].name)) {
          event_indices.Remove(events[count].name);
        }
      }
      // Entries are removed only from the front, which keeps the offset arithmetic in GetEvent
      // valid.
      events.RemoveRange(0, events.Count - maxEventLog);
    }
  }
  #endregion

  #region "FPS Data"
  /// <summary>
  /// Frame-time statistics sampled once per tracker frame from Time.deltaTime and formatted into
  /// fps_text.
  /// </summary>
  public class FPSData {
    public Averager avg_fps;
    public Averager long_avg_fps;
    public int last_count_fps;
    public int count_fps;
    public SoftTimer timer_fps;
    public Buffer<float> peaks;
    public string fps_text;
    /// <summary>
    /// Frames taking at least this many seconds (0.1 s by default, i.e. below 10 fps) are recorded
    /// in peaks.
    /// </summary>
    public float chug_limit = 0.1f;

    public FPSData() {
      avg_fps = new Averager(60);
      long_avg_fps = new Averager(10 * 60);
      timer_fps = new SoftTimer(1.0f);
      peaks = new Buffer<float>(5);
    }

    public void UpdateText() {
      string text = string.Empty;

      // Shows the frames counted in the last timer period, the rate derived from the averaged
      // frame time, and the min and max truncated to whole milliseconds; e.g. an average of 0.016
      // s prints 62.50 and a max of 0.0337 s prints 33ms.
      text += last_count_fps.ToString() + "fps (" + (1.0f / avg_fps.average).ToString("F") + ") " 
        + "Min:" + ((int)(avg_fps.min * 1000.0f)).ToString("D") + "ms "
        + "Max:" + ((int)(avg_fps.max * 1000.0f)).ToString("D") + "ms"
        ;

      text += "\nLong Avg: " + (1.0f / long_avg_fps.average).ToString("F") + " "
        + "Min:" + ((int)(long_avg_fps.min * 1000.0f)).ToString("D") + "ms "
        + "Max:" + ((int)(long_avg_fps.max * 1000.0f)).ToString("D") + "ms"
        ;

      // Each recorded peak frame time is listed on its own line in milliseconds with two decimals.
      int count = peaks.fill;
      while(count-- != 0) {
        float v = peaks.PeekLastValue(count);
        text += "\n" + (v * 1000.0f).ToString("F") + "ms";
      }

      fps_text = text;
    }

    /// <summary>
    /// Returns true, after rebuilding fps_text, only when a peak was recorded or the timer fired,
    /// so the text is not rebuilt every frame.
    /// </summary>
    public bool Update() {
      count_fps++;
      avg_fps.NewValue(Time.deltaTime);
      long_avg_fps.NewValue(Time.deltaTime);

      bool changed = false;
      if(Time.deltaTime >= chug_limit) {
        peaks.CycleRingBuffer(Time.deltaTime);
        changed = true;
      }

      // When the timer fires, the frames counted since it last fired become the displayed count,
      // and counting restarts.
      if(timer_fps.Process()) {
        last_count_fps = count_fps;
        count_fps = 0;
        changed = true;
      }

      if(changed) UpdateText();
      return changed;
    }
  }
  #endregion

  #region "Data structures"
  /// <summary>
  /// Holds all values registered under one user name; the sorted dictionaries here and in
  /// user_values give the text a stable order by user and by name.
  /// </summary>
  public class Values {
    public class Value {
      public string name;
      public double value;
      public string text;
      public string format;
      /// <summary>
      /// Tracker frame on which the entry last changed with flashing enabled; GenerateValueText
      /// fades from flashColor to color as frames pass.
      /// </summary>
      public int framecount;

      public Color32 flashColor;
      public Color32 color;

      public Value(string _name) {
        name = _name;
      }
    }

    public string username;
    public SortedDictionary<string, Value> values = new SortedDictionary<string, Value>();

    public Values(string uname) {
      username = uname;
    }
  }
  #endregion

  #region "Methods"
  /// <summary>
  /// event_indices stores each entry's absolute sequence number from event_index_counter. Because
  /// entries are only appended and trimmed from the front, the entry sits at Count − (counter −
  /// index); e.g. counter 25, Count 20 and index 7 give position 2.
  /// </summary>
  public Values.Value GetEvent(string eventname, bool merge) {
    Values.Value v = null;

    int event_index = 0;

    if(merge &&  event_indices.TryGetValue(eventname, out event_index)) {
      v = events[events.Count + event_index - event_index_counter];
    } else {
      v = new Values.Value(eventname);
      v.color = valueNormalColor;
      v.flashColor = valueFlashColor;

      // Every new entry consumes a sequence number, merged or not, so the offset stays consistent.
      int index = event_index_counter++;
      if(merge) event_indices.Add(eventname, index);
      events.Add(v);
    }

    return v;
  }

  /// <summary>
  /// Creates the user container and the entry, with the current default colors, when either is
  /// missing; never returns null.
  /// </summary>
  public Values.Value GetValue(string username, string valuename) {
    Values vs = null;
    user_values.TryGetValue(username, out vs);

    if(vs == null) {
        vs = new Values(username);
        user_values.Add(username, vs);
    }

    Values.Value v = null;
    vs.values.TryGetValue(valuename, out v);

    if(v == null) {
      v = new Values.Value(valuename);
      v.color = valueNormalColor;
      v.flashColor = valueFlashColor;

      vs.values.Add(valuename, v);
    }

    return v;
  }

  /// <summary>
  /// Lookup-only counterpart of GetValue: returns null for an unknown user or name and creates
  /// nothing.
  /// </summary>
  public Values.Value FindValue(string username, string valuename) {
    Values vs = null;
    user_values.TryGetValue(username, out vs);

    if(vs == null)
      return null;

    Values.Value v = null;
    vs.values.TryGetValue(valuename, out v);

    return v;
  }

  public void GenerateValueText(ref string text, Values.Value v, ref string prefix) {
    // Fade fraction from flash color to normal color: with flashFramesInverse at 1/100, an entry
    // changed 25 frames ago gets 0.25, and after 100 frames it is clamped to fully normal.
    var alpha = Mathf.Clamp01((frameCount - v.framecount) * flashFramesInverse);
    var col = Color32.Lerp(v.flashColor, v.color, alpha)
;
    // The four branches cover text present or absent and format present or absent; format is
    // passed to double.ToString, otherwise the default conversion is used.
    if(v.text != null && v.text.Length > 0) {
      if(v.format != null && v.format.Length > 0) {
        // The color tag is #RRGGBBAA in uppercase hex; e.g. the default normal color, fully faded,
        // gives #80FF8080.
        text += "<color=#" + col.r.ToString("X2") + col.g.ToString("X2") + col.b.ToString("X2") + col.a.ToString("X2") + ">" + prefix + v.name + "=" + v.value.ToString(v.format) + " \"" + v.text + "\"" + "</color>\n";
      }
      else {
        text += "<color=#" + col.r.ToString("X2") + col.g.ToString("X2") + col.b.ToString("X2") + col.a.ToString("X2") + ">" + prefix + v.name + "=" + v.value + " \"" + v.text + "\"" + "</color>\n";
      }
    }
    else {
      if(v.format != null && v.format.Length > 0) {
        text += "<color=#" + col.r.ToString("X2") + col.g.ToString("X2") + col.b.ToString("X2") + col.a.ToString("X2") + ">" + prefix + v.name + "=" + v.value.ToString(v.format) + "</color>\n";
      }
      else {
        text += "<color=#" + col.r.ToString("X2") + col.g.ToString("X2") + col.b.ToString("X2") + col.a.ToString("X2") + ">" + prefix + v.name + "=" + v.value + "</color>\n";
      }
    }
  }

  /// <summary>
  /// Appends one line per value of a user, in name order.
  /// </summary>
  public void GenerateValuesText(ref string text, Values vs, ref string prefix) {
    foreach(var v in vs.values.Values) GenerateValueText(ref text, v, ref prefix);
  }

  public void UpdateDisplay() {
    // Dirty flags stay set while no display is registered, so a later display still receives
    // everything; the event log is still trimmed.
    if(debugDisplay.Count == 0) { FlushEvents(); return; }

    if(fps_updated) {
      fps_updated = false;

      for(int i=0; i<debugDisplay.Count; i++)
        if(debugDisplay[i].text_fps != null) debugDisplay[i].text_fps.text = fps_data.fps_text;
    }

    // Values are rebuilt as one string for all users, each line prefixed with "user.", and that
    // same string goes to every display.
    if(values_updated) {
      values_updated = false;

      string text = string.Empty;
      foreach(var vs in user_values.Values) {
        string prefix = vs.username + ".";
        GenerateValuesText(ref text, vs, ref prefix);
      }

      for(int i=0; i<debugDisplay.Count; i++)
        if(debugDisplay[i].text_values != null) debugDisplay[i].text_values.text = text;
    }

    if(events_updated) {
      // Trimming happens here, on each display update, so the log can briefly exceed maxEventLog.
      FlushEvents();
      events_updated = false;

      string text = string.Empty;
      string prefix = string.Empty;
      // Events are listed oldest first with no prefix, since their names already include the user.
      foreach(var v in events) {
        GenerateValueText(ref text, v, ref prefix);
      }

      for(int i=0; i<debugDisplay.Count; i++)
        if(debugDisplay[i].text_events != null) debugDisplay[i].text_events.text = text;
    }
  }

  /// <summary>
  /// Applies the public settings and creates timer_values; it must run before Update, which uses
  /// that timer.
  /// </summary>
  public void Start() {
    fps_data.chug_limit = chugLimit;
    fps_data.peaks.size = chugPeaksLog;
    timer_values = new SoftTimer(valuesUpdatePeriod);
  }

  /// <summary>
  /// Tracker frame counter, advanced only by Update; framecount stamps and flash fades are measured
  /// in these frames.
  /// </summary>
  static int frameCount = 0;
  public void Update() {
    frameCount++;

    // Marks values dirty periodically even without changes, so the flash fades in the value list
    // keep advancing.
    if(timer_values.Process()) {
      values_updated = true;
    }

    bool updated = values_updated | events_updated;
    // Compound |= always evaluates its right side, so FPS sampling runs every frame; fps_updated
    // stays set until UpdateDisplay clears it.
    updated |= fps_updated |= fps_data.Update();
    if(updated)
      UpdateDisplay();
  }

  #endregion

  #region "fields"
    /// <summary>
    /// Auto flashes only when the stored data changes, Force updates and flashes even when nothing
    /// changed, and Disabled stores changes without restarting the flash.
    /// </summary>
    public enum FlashMode {
      Disabled = 0
      , Auto = 1
      , Force = 2
    };

    FPSData fps_data;
    SortedDictionary<string, Values> user_values;

    /// <summary>
    /// Maps a merged event name to its absolute sequence number; FlushEvents drops names whose
    /// entries are trimmed.
    /// </summary>
    SortedDictionary<string, int> event_indices = new SortedDictionary<string, int>();
    List<Values.Value> events = new List<Values.Value>();
    /// <summary>
    /// Total event entries ever created, used as the next sequence number.
    /// </summary>
    int event_index_counter;

    /// <summary>
    /// The flags start set so that the first display update writes every section.
    /// </summary>
    bool fps_updated = true;
    bool values_updated = true;
    bool events_updated = true;

    List<DebugTrackerDisplay> debugDisplay = new List<DebugTrackerDisplay>();

    private SoftTimer timer_values;

    /// <summary>
    /// These public settings are defaults that DebugTrackerDisplaySettings overwrites before
    /// calling Start.
    /// </summary>
    public float chugLimit = 0.1f;
    public int chugPeaksLog = 5;

    public float valuesUpdatePeriod = 0.1f;

    public float flashFramesInverse = 1.0f / 100.0f;

    public Color32 valueFlashColor = new Color32(0xff, 0xff, 0xff, 255);
    /// <summary>
    /// Alpha 128 draws normal lines half transparent.
    /// </summary>
    public Color32 valueNormalColor = new Color32(0x80, 0xff, 0x80, 128);

    public int maxEventLog = 20;
  #endregion

    public DebugTracker()
    {
      // A later instance does not replace the registered one, so the static methods never reach
      // it.
      if(theOne == null) theOne = this;
      if(fps_data == null)
        fps_data = new FPSData();
      if(user_values == null)
        user_values = new SortedDictionary<string, Values>();
    }
}
