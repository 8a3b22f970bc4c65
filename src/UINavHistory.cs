/*
 * Keeps back and forward lists of UINavController state paths and replays them through
 * ChangeState. The controller calls RecordCurrent once a state settles. The last back entry is the
 * current path, so going back moves it to the forward list and re-enters the entry below it, and
 * going forward does the reverse. Both moves are refused while the controller is transitioning.
 */
using System.Collections.Generic;
using UnityEngine;

public class UINavHistory : MonoBehaviour {
	private UINavController navController;

    [Tooltip("Maximum number of history entries. Use a negative number for unlimited.")]
    public int      backHistoryLimit = 100;
    [Tooltip("Maximum number of history entries. Use a negative number for unlimited.")]
    public int      forwardHistoryLimit = 100;

    [Tooltip("The saved UINav history. Leave it empty in editor. This is made public mostly for debugging purposes.")]
    [Header("The saved UINav history. Leave it empty in editor. This is made public mostly for debugging purposes.")]
    public List<string> backHistory = new List<string>();
    [Tooltip("The saved UINav history. Leave it empty in editor. This is made public mostly for debugging purposes.")]
    public List<string> forwardHistory = new List<string>();

    public UINavController GetUINavController()
    {
        if (navController==null) {
            navController = GetComponent<UINavController>();
        }
        if (!navController) {
            Debug.LogError("No navigation controller");
        }
        return navController;
    }

	/// <summary>
	/// The back list keeps one entry more than its limit because its last entry is the current
	/// path. Example: a limit of 100 with 103 entries drops the 2 oldest. In both lists the entries
	/// removed are the ones at index 0.
	/// </summary>
	public void TrimHistory()
    {
        if (backHistoryLimit >= 0 && backHistory.Count > backHistoryLimit + 1) {
            backHistory.RemoveRange(0, backHistory.Count - (backHistoryLimit + 1));
        }

        if (forwardHistoryLimit >= 0 && forwardHistory.Count > forwardHistoryLimit) {
            forwardHistory.RemoveRange(0, forwardHistory.Count - forwardHistoryLimit);
        }
    }

    /// <summary>
    /// Index 0 is the entry just below the current one; an index past the list gives an empty
    /// string.
    /// </summary>
    public string GetBackPath(int index = 0)
    {
        if (backHistory.Count > index+1) {
            return backHistory[backHistory.Count-index-2];
        }
        return string.Empty;
    }

    public string GetCurrentPath()
    {
        if (backHistory.Count > 0) {
            return backHistory[backHistory.Count-1];
        }
        return string.Empty;
    }

    /// <summary>
    /// The last forward entry is the next one forward.
    /// </summary>
    public string GetForwardPath(int index = 0)
    {
        if (forwardHistory.Count > index) {
            return forwardHistory[forwardHistory.Count-index-1];
        }
        return string.Empty;
    }

    /// <summary>
    /// Adds the controller's path only when it differs from the current entry, and a new entry
    /// clears the forward list. After GoBack or GoForward, a state that settles on the path they
    /// set matches the current entry, so recording it changes nothing and the forward list
    /// survives.
    /// </summary>
    public void RecordCurrent()
    {
        GetUINavController();
        if (navController!=null) {
            string newPath = navController.GetCurrentState();
            string currentPath = GetCurrentPath();
            if (currentPath != newPath) {
                backHistory.Add(newPath);
                ClearForwardHistory();
                TrimHistory();
           }
        }
    }

    public void ClearForwardHistory()
    {
        forwardHistory.Clear();
    }

    public void ClearBackHistory()
    {
        backHistory.Clear();
    }

    /// <summary>
    /// Needs at least two entries, since the last one is the path being left.
    /// </summary>
    public void GoBack()
    {
        GetUINavController();
        if (navController!=null && !navController.IsTransitioning() && backHistory.Count > 1) {
            string currentpath = GetCurrentPath();
            backHistory.RemoveAt(backHistory.Count-1);
            forwardHistory.Add(currentpath);
            TrimHistory();
            navController.ChangeState(GetCurrentPath());
        }
    }

    public void GoForward()
    {
        GetUINavController();
        if (navController!=null && !navController.IsTransitioning() && forwardHistory.Count > 0) {
            string newpath = GetForwardPath();
            forwardHistory.RemoveAt(forwardHistory.Count-1);
            backHistory.Add(newpath);
            TrimHistory();
            navController.ChangeState(GetCurrentPath());
        }
    }

    void Awake()
    {
        GetUINavController();
        if (backHistory.Count > 0) {
            Debug.LogWarning("Back history is not empty.");
        }
        if (forwardHistory.Count > 0) {
            Debug.LogWarning("Forward history is not empty.");
        }
    }
}
