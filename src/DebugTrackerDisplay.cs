/*
 * UI component that registers itself with DebugTracker while enabled, so the tracker writes FPS,
 * value and event text into its non-null Text fields; a button toggles the panel.
 */
using UnityEngine;

using UnityEngine.UI;

public class DebugTrackerDisplay : MonoBehaviour {

  public Text text_fps;
  public Text text_values;
  public Text text_events;

  public GameObject panel_display;

  public string currentUsername = "*";
  public string currentMatch = "*";

  public void OnClick_DisplayButton()
  {
    panel_display.SetActive(!panel_display.activeSelf);
  }

	void OnEnable()
  {
    DebugTracker.AddDisplay(this);
  }

	void OnDisable()
  {
    DebugTracker.RemoveDisplay(this);
  }
}
