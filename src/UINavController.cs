/*
 * Moves a stack of UINav screens toward a target stack, one animated step at a time. ChangeState
 * and the push, pop and swap calls edit uiTargetState. StartNextTransition then compares the
 * target with uiState, the shown stack, and starts a single pop or push. A UINav reports each
 * finished step through TransitionDoneFor, and the next Update applies it and starts the following
 * step until both stacks match. Extra layers named by target entries are shown and hidden by
 * reference count, and settled states can be recorded into a UINavHistory found up the hierarchy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UINavController : MonoBehaviour
{
	/// <summary>
	/// One shared layer: how many target entries currently request it, and the UINav shown while
	/// that count is above zero.
	/// </summary>
	private class AdditionalLayerStatus {
		public int ref_count;
		public UINav uiNav;
		
		public AdditionalLayerStatus() {
			ref_count=0;
			uiNav=null;
		}
	}
	
	private	 List<UINav> 					uiState = new List<UINav>();
	/// <summary>
	/// Edited at once by path changes, while uiState follows it one step at a time; the last entry
	/// of each list is the top.
	/// </summary>
	private	 List<UINav> 					uiTargetState = new List<UINav>();
	
	/// <summary>
	/// The set blocks a second registration of the same UINav, and the map finds UINavs by
	/// GameObject name.
	/// </summary>
	private	 HashSet<UINav>                 hashed_entries = new HashSet<UINav>();
	private	 Dictionary<string, UINav>      entries=new Dictionary<string, UINav>();
	private  Dictionary<string,AdditionalLayerStatus> additionalLayerStatus=new Dictionary<string, AdditionalLayerStatus>();
	
	[Tooltip("The UINav path to use when activating. Can be empty to keep all hidden.")]
    public string          initialUI;
	private bool           gotoInitialState=true;
	
    private bool           transitionOut;              // The direction for the next transition, popping UIs (true) or pushing UIs (false)
    /// <summary>
    /// Set from the start of a pop or push until its completion is processed; while set,
    /// StartNextTransition returns at once and history navigation is ignored.
    /// </summary>
    private bool           transitioning;    
	
	
					    List<UINav> 		        completedTransitions=new List<UINav>();

    private  ScriptLib.SoftTimer      transitionTimer;

    private  ScriptLib.SoftTimer       idleTimer;
	
	[Tooltip("Timeout for when transitions hang. This attempts to keep things going when there's a transition animation bug.")]
    public float                        defaultTransitionTimeOut = 3.0f;
	[Tooltip("Value multiplied with the absolute of UINav negative timeout.")]
    public float                        defaultIdleTimeOut = 10.0f;

    /// <summary>
    /// The entry whose pop was started last; a push or a named path segment clears it, so a
    /// pop-land action runs only when a pop was the final step.
    /// </summary>
    private UINav                       popNav;

    private UINavHistory                uinavHistory;

    /// <summary>
    /// Set while ChangeState issues its steps, so the completion handler leaves the settled-state
    /// actions to ChangeState.
    /// </summary>
    private bool                        insideChangeState;


	/// <summary>
	/// Counts one more request for a layer, creating its record on first use; the layer is shown
	/// only on the step from 0 to 1. Example: two target entries that list the same layer show it
	/// once, and it stays shown until both release it. An unknown name logs an error and counts
	/// nothing.
	/// </summary>
	protected void AddLayer(string name,GameObject go) {
		AdditionalLayerStatus s=null;
		if (!additionalLayerStatus.TryGetValue(name,out s)) {
			UINav u=GetUINav(name);
			if (u==null) {
				Debug.LogError("UINav "+name+" not found",go);
				return;
			}
			s=new AdditionalLayerStatus();
			s.uiNav=u;
			additionalLayerStatus.Add(name,s);
		}
		if ((++s.ref_count)==1) {
			try {
				s.uiNav.TransitionDisplay(true);
			} catch (Exception e) {
				Debug.LogException(e,s.uiNav.gameObject);
			}
		}
	}

	/// <summary>
	/// Undoes one AddLayer and hides the layer when its count drops to zero.
	/// </summary>
	protected void RemoveLayer(string name) {
		AdditionalLayerStatus s=null;
		if (!additionalLayerStatus.TryGetValue(name,out s)) {
			Debug.LogError("UINavController bug: UINav "+name+" not in dictionary",this);
			return;
		}
		if ((--s.ref_count)==0) {
			try {
				s.uiNav.TransitionDisplay(false);
			} catch (Exception e) {
				Debug.LogException(e,s.uiNav.gameObject);
			}
		}
	}
	
	/// <summary>
	/// A target entry holds one count on each of its additionalLayers from the moment it joins
	/// uiTargetState until it leaves.
	/// </summary>
	protected void AddLayersFor(UINav nav) {
		foreach(string n in nav.additionalLayers) {
			AddLayer(n,nav.gameObject);
		}
	}
	
	protected void RemoveLayersFor(UINav nav) {
		foreach(string n in nav.additionalLayers) {
			RemoveLayer(n);
		}
	}

    /// <summary>
    /// Returns the first controller on go or any of its parents, or null once the root is reached
    /// without one.
    /// </summary>
    public static UINavController GetUINavControllerFor(GameObject go) {
        UINavController uinavController;
        for(;;) {
            uinavController = go.GetComponent<UINavController>();
            if (uinavController!=null) {
                return uinavController;
            } else if (go.transform.parent==null) {
                break;
            }
            go = go.transform.parent.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Empty segments are dropped, so "/A//B/" gives A and B; the leading slash is read separately
    /// in ChangeState.
    /// </summary>
    private string[] SplitPath(string s) {
        return s.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Uses the same upward walk and caches the result; while none is found, every call searches
    /// again and logs an error.
    /// </summary>
    public UINavHistory GetUINavHistory()
    {
        if (uinavHistory==null) {
            GameObject go = gameObject;
            for (;;) {
                uinavHistory = go.GetComponent<UINavHistory>();
                if (uinavHistory!=null || go.transform.parent == null) {
                    break;
                }
                go = go.transform.parent.gameObject;
            }
        }
        if (!uinavHistory) {
            Debug.LogError("No UINavHistory found");
        }
        return uinavHistory;
    }

	public void HistoryBack() {
		if (!IsTransitioning()) {
			UINavHistory hist=GetUINavHistory();
			if (hist!=null) {
				hist.GoBack();
			}
		}
	}

	public void HistoryForward() {
		if (!IsTransitioning()) {
			UINavHistory hist=GetUINavHistory();
			if (hist!=null) {
				hist.GoForward();
			}
		}
	}
	
	public bool IsTransitioning() {
		return transitioning;
	}

    public UINav GetCurrentTopNavEntry()
    {
        return uiState.Count>0 ? uiState[uiState.Count-1] : null;
    }

    public UINav GetUINav(string name)
    {
        UINav tmp = null;
        entries.TryGetValue(name,out tmp);
        return tmp;
    }

    /// <summary>
    /// Turns a path into edits of the target stack. A leading '/' empties it first, '..' pops, and
    /// '.' makes later names push; a name replaces the top entry until a name or '.' has been seen,
    /// and pushes after that. Examples: "/A/B" clears, adds A to the empty stack and pushes B;
    /// "../C" on [A, B] pops B and swaps A for C, giving [C]; "./C" pushes C. An empty path edits
    /// nothing.
    /// </summary>
    public void ChangeState(string path, bool instant = false)
    {
        bool atroot = path.Length > 0 && path[0] == '/';
        string[] states = SplitPath(path);

        bool ptIsDot = true;

        // The dropped entries' layers are released after the new path has added its own, so a
        // layer both use is not hidden and reshown.
        List<UINav> dropped = new List<UINav>();
        if (atroot) {
            dropped.AddRange(uiTargetState);
            uiTargetState.Clear();
        }

        insideChangeState = true;

        foreach (string s in states) {
            if (s == ".")
				ptIsDot = false;
            else if (s == "..")
				PopState();
			else {
				if (ptIsDot) {
					SwapState(s);
				} else {
					PushToState(s);
				}
				// A named step supersedes any pop begun earlier in this path, so no pop-land
				// action follows it.
				popNav = null;
				ptIsDot=false;
			}
        }
        foreach (UINav nav in dropped) {
            RemoveLayersFor(nav);
        }
        // The root alone names no screen, so the cleared target has to start its own steps.
        if (atroot) {
            StartNextTransition();
        }
        // When no step was started, for example because the stacks already match, no completion
        // will come, so the settled-state actions run here.
        if (!transitioning) {
            DoPostTransitionActions();
        }
        insideChangeState = false;

        DumpStateToDebugTracker();
    }

    /// <summary>
    /// Runs once the stacks match: records history if the top entry asks for it, then, if the final
    /// step was a pop, applies the popLandAction of the entry it revealed.
    /// </summary>
    private void DoPostTransitionActions()
    {
        UINav top = GetCurrentTopNavEntry();
        if (top!=null && top.recordHistory) {
            UINavHistory hist = GetUINavHistory();
            if (hist!=null) {
                hist.RecordCurrent();
            } else {
                Debug.LogError("No UINavHistory but UINav \""+top.gameObject.name+"\" has recordHistory = true");
            }
        }
        if (popNav!=null) {
            popNav = null;
            DoPopAction();
        }
    }
	
	public void RestartIdleTimer() {
		StartIdleTimer();
	}

    private void StartIdleTimer()
    {
        idleTimer = null;
		UINav top=GetCurrentTopNavEntry();
		if (top!=null) {
			// A zero or negative idleTimeOut scales the default. Example: -2 with the default 10
			// gives 20 seconds; 0 gives 0, so no timer is made; a positive value is used as is.
			float timeout = top.idleTimeOut<=0.0f ? -defaultIdleTimeOut*top.idleTimeOut : top.idleTimeOut;
			if (timeout>0)
			{
				idleTimer = new ScriptLib.SoftTimer(timeout);
			}
		}
    }

    /// <summary>
    /// The top entry here is the leaving one for a pop and the entering one for a push; a
    /// non-positive longTransitionTimeOut falls back to defaultTransitionTimeOut.
    /// </summary>
    private void StartTransitionTimer()
    {
        transitionTimer = null;
        UINav top=GetCurrentTopNavEntry();
        if (top!=null) {
            transitionTimer = new ScriptLib.SoftTimer(top.longTransitionTimeOut>0.0f ? top.longTransitionTimeOut : defaultTransitionTimeOut);
        }
    }

    /// <summary>
    /// The leaving entry stays in uiState until its completion is processed, so it is still the top
    /// entry that the completion is matched against.
    /// </summary>
    private void StartTransitionPop()
    {
        StartTransitionTimer();
        UINav top=GetCurrentTopNavEntry();
        if (top!=null) {
            try {
                top.TransitionDisplay(false);
            } catch (Exception e) {
                Debug.LogException(e, top.gameObject);
            }
        }
        popNav      = top;
    }

    private void StartTransitionPush(UINav n)
    {
        // The entering UINav is added at once so it is the top entry, which is the entry
        // DelayedProcessTransitionDoneFor accepts completion for, and whose timeout applies.
        uiState.Add(n);
        StartTransitionTimer();
        try {
            n.TransitionDisplay(true);
        } catch (Exception e) {
            Debug.LogException(e, n.gameObject);
        }
        popNav      = null;
    }

    /// <summary>
    /// Builds "/A/B" from GameObject names, or an empty string for an empty stack; the leading
    /// slash makes the path absolute when it is passed back to ChangeState.
    /// </summary>
    public string GetTargetState()
	{
		string res=String.Empty;
        foreach (UINav a in uiTargetState)
            res += "/" + a.gameObject.name;
		return res;
	}
	
	public string GetCurrentState()
	{
		string res=String.Empty;
        foreach (UINav a in uiState)
            res += "/" + a.gameObject.name;
		return res;
	}
	
	public void DumpStateToDebugTracker()
    {
        string statePath = string.Empty;
        foreach (UINav a in uiState) {
            statePath += "/" + a.gameObject.name;
        }
        string targetStatePath = string.Empty;
        foreach (UINav a in uiTargetState) {
            targetStatePath += "/" + a.gameObject.name; 
        }
        DebugTracker.SetValueText(gameObject.name, "currentState", statePath);
        DebugTracker.SetValueText(gameObject.name, "targetState", targetStatePath);
    }

    public void DumpState()
    {
        string statePath = transitionOut ? "out" : string.Empty;
        if (transitioning)
            statePath += " tr";
        statePath += " s=";
        foreach (UINav a in uiState)
            statePath += "/" + a.gameObject.name;
        statePath += " t=";
        foreach (UINav a in uiTargetState)
            statePath += "/" + a.gameObject.name;
        Debug.Log(statePath);
    }

    private void DoPopAction()
    {
        UINav top = GetCurrentTopNavEntry();
        if (top!=null) {
            switch (top.popLandAction) {
            case UINav.POP_ACTION.None:
                break;
            case UINav.POP_ACTION.Next:
                top.GoNext();
                break;
            case UINav.POP_ACTION.Prev:
                top.GoPrev();
                break;
            case UINav.POP_ACTION.Idle:
                top.IdleTimeOut();
                break;
            case UINav.POP_ACTION.Pop:
                top.Pop();
                break;
            }
        }
    }

    /// <summary>
    /// Starts at most one step. It pops if uiState is longer than the target or differs at some
    /// index; otherwise it pushes the first missing target entry; otherwise it only starts the idle
    /// timer. Example: shown [A, B] with target [A, C] differ at index 1, so B is popped; after
    /// that completion, [A] against [A, C] pushes C.
    /// </summary>
    private void StartNextTransition()
    {
        if (transitioning) {
            return;
        }
        transitionOut  = false;
        if (uiState.Count>uiTargetState.Count) {
            // Too many entries on stack. Simple pop.
            transitionOut = true;
        } else {
            int i = 0;
            for (; i<uiState.Count && i<uiTargetState.Count; ++i) {
                if (!object.ReferenceEquals(uiState[i],uiTargetState[i])) {
                    transitionOut = true;
                    break;
                }
            }
            if (!transitionOut) {
                if (uiTargetState.Count>uiState.Count) {
                    transitioning = true;
                    StartTransitionPush(uiTargetState[i]);
                    return;
                } else {
                    transitioning = false;
                    StartIdleTimer();
                    return;
                }
            }
        }

        transitioning = true;
        StartTransitionPop();
    }

    /// <summary>
    /// Only queues the entry; Update handles it later.
    /// </summary>
    public void TransitionDoneFor(UINav uiNavEntry)
    {
		completedTransitions.Add(uiNavEntry);
	}
	
	/// <summary>
	/// Accepts completion only for the top of uiState. A non-top report from a registered
	/// additional layer is ignored without a message, and any other non-top report is logged. On
	/// acceptance, a finished pop removes its entry and the next step starts; if none starts, the
	/// settled-state actions run unless ChangeState is in progress.
	/// </summary>
	protected void DelayedProcessTransitionDoneFor(UINav uiNavEntry) {
        int i=uiState.LastIndexOf(uiNavEntry);
        if (i!=uiState.Count-1) {
			AdditionalLayerStatus s=null;
			if (additionalLayerStatus.TryGetValue(uiNavEntry.gameObject.name,out s)) {
				return;
			}
            Debug.LogError("Transition not in progress for "+uiNavEntry.gameObject.name);
            return;
        }

        transitioning = false;
        transitionTimer = null;

        if (transitionOut) {
            uiState.RemoveAt(i);
        }
        StartNextTransition();
        if (!transitioning && !insideChangeState) {
            DoPostTransitionActions();
        }
    }

    public void PopState()
    {
        if (uiTargetState.Count>0) {
            RemoveLayersFor(uiTargetState[uiTargetState.Count-1]);
            uiTargetState.RemoveAt(uiTargetState.Count-1);
        }
        StartNextTransition();
    }

    public void PushToState(string name)
    {
        UINav tmp = null;
        entries.TryGetValue(name,out tmp);
        if (tmp==null) {
            Debug.LogError("UINav object \""+name+"\" not found.");
            return;
        }
        uiTargetState.Add(tmp);
		AddLayersFor(tmp);

		StartNextTransition();
	}
	
	/// <summary>
	/// Replaces the top target entry, or adds one if the target is empty. The new entry's layers
	/// are counted before the old entry's are released, so a layer both share never reaches zero
	/// and is not hidden.
	/// </summary>
	public void SwapState(string name)
    {
        UINav tmp = null;
        entries.TryGetValue(name,out tmp);
        if (tmp==null) {
            Debug.LogError("UINav object \""+name+"\" not found.");
            return;
        }

		if (uiTargetState.Count > 0) {
            AddLayersFor(tmp);
            RemoveLayersFor(uiTargetState[uiTargetState.Count-1]);
			uiTargetState[uiTargetState.Count-1] = tmp;
        } else {
			uiTargetState.Add(tmp);
            AddLayersFor(tmp);
        }

		StartNextTransition();
	}
	
    /// <summary>
    /// Registers a UINav once and resets it. GameObject names must differ between registered
    /// UINavs, because Dictionary.Add throws on a repeated key.
    /// </summary>
    public void AddUINav(UINav uiNavEntry)
    {
        if (hashed_entries.Add(uiNavEntry)) {
            entries.Add(uiNavEntry.gameObject.name, uiNavEntry);
            try {
                uiNavEntry.HardReset();
            } catch (Exception e) {
                Debug.LogException(e, uiNavEntry.gameObject);
            }
        }
    }

    private void Start() {
	}
    private void Awake() {
        ScanUINavs();
	}

    /// <summary>
    /// Takes UINav's shared list of weak references and sets the static field to null, so
    /// LateUpdate rescans only after it is filled again. Each UINav still alive is added to the
    /// controller its GetUINavController returns, if there is one.
    /// </summary>
    static void ScanUINavs() {
        List<WeakReference> navs = UINav.uiNavs;
        UINav.uiNavs = null;
        if (navs!=null) {
            foreach (WeakReference w in navs) {
                UINav nav = w.Target as UINav;
                if (nav!=null) {
                    UINavController ctr = nav.GetUINavController();
                    if (ctr) {
                        ctr.AddUINav(nav);
                    }
                }
            }
        }
    }

    void DoIdleTimeOut() {
        UINav top = GetCurrentTopNavEntry();
        if (top!=null) {
            top.IdleTimeOut();
        } else {
             Debug.LogError("top == null");
        }
    }

    /// <summary>
    /// Treats a stuck step as finished by queuing a completion for the top entry, the same entry
    /// the step's timer was based on.
    /// </summary>
    void DoTransitionTimeOut() {
        UINav top = GetCurrentTopNavEntry();
        if (top!=null) {
            Debug.LogError("transition timeout for "+top.gameObject.name);
            TransitionDoneFor(top);
        } else {
             Debug.LogError("top == null");
        }
    }

    void Update() {
		if (completedTransitions.Count>0) {  // DelayedProcessTransitionDoneFor(a) may call TransitionDoneFor, let's protect the list.
			// Swapping in a fresh list makes completions reported during this loop wait for the
			// next Update.
			List<UINav> ct=completedTransitions;
			completedTransitions=new List<UINav>();
	        foreach (UINav a in ct) {
	            DelayedProcessTransitionDoneFor(a);
	        }
		}
    }

    void LateUpdate()
    {
        // UINavs made since the last scan are added first, so the initial state can name them.
        if (UINav.uiNavs != null) {
            ScanUINavs();
        }

		if (gotoInitialState) {
			ChangeState(initialUI);
			gotoInitialState=false;
		}

        if (transitionTimer != null)
        {
            if ( transitionTimer.Process() ) {
                DoTransitionTimeOut();
            }
        }

        if (idleTimer != null)
        {
            if (idleTimer.Process()) {
                DoIdleTimeOut();
            }
        }
    }
}
