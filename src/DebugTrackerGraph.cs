/*
 * Declares a graph holding an Averager, and a manager with static size limits and a material and
 * texture pairing.
 */
using UnityEngine;

using ScriptLib;

public class DebugTrackerGraph {

  public Averager values;

}

public class DebugTrackerGraphManager {

  public static int maxTextureSize = 512;
  public static Vector2 graphSize = new Vector2(64.0f, 16.0f);

  public class MaterialEntry {
    public Material material;
    public Texture2D texture;
  }

}
