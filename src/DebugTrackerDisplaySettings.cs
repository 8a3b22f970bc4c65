/*
 * Configures the shared DebugTracker from inspector fields and drives its per-frame Update. The
 * first instance to start keeps its root object across scene loads and stays; later instances
 * apply their settings and then remove this component.
 */
using UnityEngine;

public class DebugTrackerDisplaySettings : MonoBehaviour {
  public GameObject DebugDisplayRoot;

  static int start_index = 0;
  bool first;

  public float chugLimit = 0.1f;
  public int chugPeaksLog = 5;

  public float valuesUpdatePeriod = 0.1f;

  public float flashFramesInverse = 1.0f / 100.0f;

  public Color32 valueFlashColor = new Color32(0xff, 0xff, 0xff, 255);
  public Color32 valueNormalColor = new Color32(0x80, 0xff, 0x80, 128);

  public int maxEventLog = 20;
  	
	void Start () {
    DebugDisplayRoot.SetActive(false);

    if(DebugTracker.theOne == null) new DebugTracker();

    // start_index is static and never decreases, so only the first Start in the process counts as
    // first.
    first = (++start_index == 1);

    if(first) {
      var g = this.gameObject;
      while(g.transform.parent != null)
        g = g.transform.parent.gameObject;
      GameObject.DontDestroyOnLoad(g);
    }

    var t = DebugTracker.theOne;

    t.chugLimit = chugLimit;
    t.chugPeaksLog = chugPeaksLog;
    t.valuesUpdatePeriod = valuesUpdatePeriod;
    t.flashFramesInverse = flashFramesInverse;
    t.valueFlashColor = valueFlashColor;
    t.valueNormalColor = valueNormalColor;
    t.maxEventLog = maxEventLog;
    // Every instance reapplies its settings and restarts timer_values, so the last one to start
    // wins.
    t.Start();

    if(!first) {
      Destroy(this);
    }
	}

	void Update () {
    if(first)
      DebugTracker.theOne.Update();
	}
}
