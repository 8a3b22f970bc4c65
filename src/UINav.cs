/*
 * Manages one navigable UI screen inside a UINavController hierarchy. It turns Next, Prev, Pop,
 * idle, history and custom-state requests into controller calls, and it drives the screen's show
 * and hide transitions. A request goes through only when the controller is not mid-transition and,
 * except for history moves, when this screen is the controller's current top entry. Any action can
 * be put on hold: a request that arrives while held is recorded in changeHeld and replayed by
 * PutOnHold when the hold is lifted. TransitionDisplay starts a show or hide and fires the In or
 * Out callbacks; SignalTransitionDone later fires the matching Done callbacks and reports back to
 * the controller.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class UINav : MonoBehaviour {
    /// <summary>
    /// Process-wide registry of weak references to every constructed UINav, filled by the
    /// constructor; weak entries do not keep the screens alive.
    /// </summary>
    public static List<System.WeakReference> uiNavs = null;
    /// <summary>
    /// Weak references to UINavActivatedBase listeners added through AddMe; null until the first
    /// listener registers.
    /// </summary>
    public List<System.WeakReference> activatedObjects;

    [System.Serializable]
    public class UINavEvents {
        public UnityEvent transitionIn;
        public UnityEvent transitionInDone;
        public UnityEvent transitionOut;
        public UnityEvent transitionOutDone;
    }

    public enum POP_ACTION {
        None = 0,
        Next = 1,
        Prev = 2,
        Idle = 3,
        Pop = 4
    }

    /// <summary>
    /// Values run from 0 to 6 with no gaps and are used directly as indexes into onHold and
    /// changeHeld, so any new member must keep them contiguous from zero. All is a single hold that
    /// blocks every action at once.
    /// </summary>
    public enum HELD_ACTIONS {
        Next = 0,
        Prev = 1,
        Pop = 2,
        HistoryBack = 3,
        HistoryForward = 4,
        Idle = 5,
        All = 6
    }


    [Header ("Automatic action when poping (\"..\") onto this UINav")]
    public POP_ACTION popLandAction;
    [Header ("Idle timeout in seconds. negative: n * -UINavController.defaultIdleTimeOut. 0 to disable.")]
    [Tooltip("Idle timeout in seconds. Use a negative value (eg: -1) to multiply by -UINavController.defaultIdleTimeOut. 0 to disable.")]
    public float idleTimeOut;
    public string idleTimeOutState;
    public string nextState;
    public string prevState;
		
    [Tooltip ("Record history into UINavHistory when landing on this UINav")]
    public bool recordHistory;

    [Header ("Override for very long transitions (0 = use default UINavController.defaultTransitionTimeOut)")]
    public float longTransitionTimeOut;

    /// <summary>
    /// Per-action hold flags, sized from the enum's member count (7) and indexed by enum value; for
    /// example, HELD_ACTIONS.Pop reads slot 2.
    /// </summary>
    private bool[] onHold = new bool[System.Enum.GetNames(typeof(HELD_ACTIONS)).Length];
    /// <summary>
    /// Per-action flags marking a request that arrived while held and is waiting to be replayed on
    /// release.
    /// </summary>
    private bool[] changeHeld = new bool[System.Enum.GetNames(typeof(HELD_ACTIONS)).Length];
    /// <summary>
    /// The state a held GoToState asked for; it rides on the pending Next.
    /// </summary>
    private string heldState;

    public List<string> additionalLayers = new List<string>();

    public UINavEvents uiNavEvents = new UINavEvents ();
    /// <summary>
    /// Last requested visibility. TransitionDisplay uses it to ignore repeat requests, and
    /// SignalTransitionDone uses it to choose between In-done and Out-done.
    /// </summary>
    private bool stateShown; 
    /// <summary>
    /// Fetched lazily from this GameObject; when it is absent, transitions finish immediately in
    /// TransitionDisplayInternal.
    /// </summary>
    private Animator anim;
    /// <summary>
    /// Cache for GetUINavController, set on the first successful search.
    /// </summary>
    private UINavController uinavController;

    /// <summary>
    /// Every instance adds itself to uiNavs, creating the list on first use.
    /// </summary>
    public UINav () {
        if (uiNavs == null) {
            uiNavs = new List<System.WeakReference> ();
        }
        uiNavs.Add (new System.WeakReference (this, false));
    }

    public bool IsOnHold (HELD_ACTIONS action) {
        return onHold [(int)action];
    }

    public bool IsActionPendingRelease (HELD_ACTIONS action) {
        return changeHeld [(int)action];
    }

    /// <summary>
    /// Applies the hold (or a release, when false) to each action in enum order, All included.
    /// </summary>
    public void PutOnHoldAll (bool hold = true) {
        foreach (var a in System.Enum.GetValues(typeof(HELD_ACTIONS))) {
            PutOnHold ((HELD_ACTIONS)a, hold);
        }
    }

    /// <summary>
    /// Releases in enum order with All last. An action replayed before All is released goes through
    /// its Go method while All still holds it, so it is flagged pending again.
    /// </summary>
    public void ReleaseHoldAll () {
        foreach (var a in System.Enum.GetValues(typeof(HELD_ACTIONS))) {
            PutOnHold ((HELD_ACTIONS)a, false);
        }
    }

    /// <summary>
    /// Does nothing unless the hold state actually changes. On release, a pending request for that
    /// action is replayed through RunHeld. Releasing All instead replays only the first pending
    /// action in enum order, and RunHeld clears every other pending flag. Example: Prev and Pop are
    /// both pending when All is released; Prev (1) runs and Pop's request is dropped.
    /// </summary>
    public void PutOnHold (HELD_ACTIONS action, bool hold = true) {
        if (onHold [(int)action] != hold) {
            onHold [(int)action] = hold;
            if (!hold) {
                // Clears All's own pending flag first so the scan below cannot pick it.
                if (action == HELD_ACTIONS.All) {
                    changeHeld [(int)action] = false;
                    foreach (var a in System.Enum.GetValues(typeof(HELD_ACTIONS))) {
                        if (changeHeld [(int)a]) {
                            RunHeld ((HELD_ACTIONS)a);
                            break;
                        }
                    }
                } else {
                    if (changeHeld [(int)action]) {
                        RunHeld (action);
                    }
                }
            }
        }
    }

    public void ReleaseHold (HELD_ACTIONS action) {
        PutOnHold (action, false);
    }

    /// <summary>
    /// Reads heldState before ClearHeldStates wipes it. A pending Next that carries a state goes to
    /// that state instead of nextState; any other action goes back through DoAction, which
    /// re-checks its own hold.
    /// </summary>
    void RunHeld (HELD_ACTIONS action) {
        string state = heldState;
        ClearHeldStates ();
        if (state != null && action == HELD_ACTIONS.Next) {
            GoToState (state);
        } else {
            DoAction (action);
        }
    }

    /// <summary>
    /// Drops every pending request and any held custom state. It runs on each transition and hard
    /// reset, so requests made before one are never replayed after it.
    /// </summary>
    public void ClearHeldStates () {
        heldState = null;
        foreach (var a in System.Enum.GetValues(typeof(HELD_ACTIONS))) {
            changeHeld [(int)a] = false;
        }
    }

    /// <summary>
    /// Copies to an array first because entries are removed while iterating. The list is gone
    /// once a UINavController has scanned it.
    /// </summary>
    void CleanUpRefs () {    
        if (uiNavs == null) return;
        foreach (var wr in uiNavs.ToArray ()) {
            if (wr == null || !wr.IsAlive) {
                uiNavs.Remove (wr);
            } else if (object.ReferenceEquals (wr.Target, this)) {
                uiNavs.Remove (wr);
            }
        }
    }

    /// <summary>
    /// Runs when the garbage collector reclaims the instance, pruning dead entries and this one
    /// from the shared registry.
    /// </summary>
    ~UINav () {
        CleanUpRefs ();
    }

    /// <summary>
    /// Walks from this GameObject up through its parents and caches the first UINavController
    /// found, including one on this same object. It returns null at the root; a null result is not
    /// cached, so the next call searches again. The cache is not refreshed if the object is later
    /// reparented.
    /// </summary>
    public UINavController GetUINavController () {
        if (uinavController != null) {
            return uinavController;
        }

        GameObject curr = this.gameObject;    
        while (true) {
            UINavController cont = curr.GetComponent<UINavController> ();
            if (cont != null) {
                uinavController = cont;
                return cont;
            }

            Transform trns = curr.transform.parent;
            if (trns == null) {
                return null;
            }
            curr = trns.gameObject;
        }
    }

    /// <summary>
    /// Stores a weak reference so registration does not keep the listener alive; dead entries are
    /// pruned before each notification.
    /// </summary>
    public void AddMe (UINavActivatedBase o) {
        if (activatedObjects == null) {
            activatedObjects = new List<System.WeakReference> ();
        }
        activatedObjects.Add (new System.WeakReference (o));
    }

    /// <summary>
    /// Identity comparison against the controller's top entry, so only the screen currently on top
    /// passes.
    /// </summary>
    public bool IsCurrentTopNav () {
        UINavController cont = GetUINavController ();
        return (object.ReferenceEquals (cont.GetCurrentTopNavEntry (), this));
    }

    /// <summary>
    /// Same gating as GoNext, but it moves to idleTimeOutState; the Idle hold or All defers it.
    /// </summary>
    public void IdleTimeOut () {
        UINavController cont = GetUINavController ();
        if (!cont.IsTransitioning () && IsCurrentTopNav ()) {
            if (onHold [(int)HELD_ACTIONS.Idle] || onHold [(int)HELD_ACTIONS.All]) {
                changeHeld [(int)HELD_ACTIONS.Idle] = true;
            } else {
                cont.ChangeState (idleTimeOutState, false);
            }
        }
    }

    /// <summary>
    /// Returns the UINav on go itself or on its nearest ancestor, or null at the root. The static
    /// wrappers below use it so any child object, such as a button or an animator, can act on its
    /// enclosing screen.
    /// </summary>
    static public UINav GetNavFor (GameObject go) {
        while (true) {
            UINav nav = go.GetComponent<UINav> ();
            if (nav != null) {
                return nav;
            }

            if (go.transform.parent == null) {
                return null;
            }
            go = go.transform.parent.gameObject;
        }
    }

    /// <summary>
    /// Each static wrapper logs an error naming go and returns when no enclosing UINav exists.
    /// </summary>
    static public void RestartIdleTimer (GameObject go) {
        UINav nav = GetNavFor (go);
        if (nav == null) {
            Debug.LogError ("No UINav object for " + go.name);
            return;
        }
        nav.RestartIdleTimer ();
    }

    static public void GoNext (GameObject go) {
        UINav nav = GetNavFor (go);
        if (nav == null) {
            Debug.LogError ("No UINav object for " + go.name);
            return;
        }
        nav.GoNext ();
    }

    static public void GoPrev (GameObject go) {
        UINav nav = GetNavFor (go);
        if (nav == null) {
            Debug.LogError ("No UINav object for " + go.name);
            return;
        }
        nav.GoPrev ();
    }

    static public void HistoryBack (GameObject go) {
        UINav nav = GetNavFor (go);
        if (nav == null) {
            Debug.LogError ("No UINav object for " + go.name);
            return;
        }
        nav.HistoryBack ();
    }

    static public void HistoryForward (GameObject go) {
        UINav nav = GetNavFor (go);
        if (nav == null) {
            Debug.LogError ("No UINav object for " + go.name);
            return;
        }
        nav.HistoryForward ();
    }

    static public void GoToState (GameObject go, string state) {
        UINav nav = GetNavFor (go);
        if (nav == null) {
            Debug.LogError ("No UINav object for " + go.name);
            return;
        }
        nav.GoToState (state);
    }

    static public void Pop (GameObject go) {
        UINav nav = GetNavFor (go);
        if (nav == null) {
            Debug.LogError ("No UINav object for " + go.name);
            return;
        }
        nav.Pop ();
    }

    static public void IdleTimeOut (GameObject go) {
        UINav nav = GetNavFor (go);
        if (nav == null) {
            Debug.LogError ("No UINav object for " + go.name);
            return;
        }
        nav.IdleTimeOut ();
    }

    /// <summary>
    /// Restarts the controller's idle timer only while this screen is on top and no transition is
    /// running; holds do not affect it.
    /// </summary>
    public void RestartIdleTimer () {
        UINavController cont = GetUINavController ();
        if (!cont.IsTransitioning () && IsCurrentTopNav ()) {
            cont.RestartIdleTimer ();
        }
    }

    /// <summary>
    /// Entry point for replays and for callers that name an action by enum. A held action is only
    /// flagged pending here; otherwise the call goes to the matching Go method, which re-checks the
    /// transition, top-nav and All conditions.
    /// </summary>
    public void DoAction (HELD_ACTIONS action) {
        if (onHold [(int)action]) {
            changeHeld [(int)action] = true;
            return;
        }

        switch (action) {
        case HELD_ACTIONS.Next:   
            GoNext ();
            break;
        case HELD_ACTIONS.Prev:   
            GoPrev ();
            break;
        case HELD_ACTIONS.Idle:   
            IdleTimeOut ();
            break;
        case HELD_ACTIONS.Pop:   
            Pop ();
            break;
        case HELD_ACTIONS.HistoryBack:   
            HistoryBack ();
            break;
        case HELD_ACTIONS.HistoryForward:   
            HistoryForward ();
            break;
        }
    }

    /// <summary>
    /// Requests are dropped, not queued, while the controller is transitioning or another screen is
    /// on top. When Next or All is held, the request is flagged for replay; otherwise the
    /// controller changes to nextState.
    /// </summary>
    public void GoNext () {
        UINavController cont = GetUINavController ();
        if (!cont.IsTransitioning () && IsCurrentTopNav ()) {
            if (onHold [(int)HELD_ACTIONS.Next] || onHold [(int)HELD_ACTIONS.All]) {
                changeHeld [(int)HELD_ACTIONS.Next] = true;
            } else {
                cont.ChangeState (nextState, false);
            }
        }
    }

    /// <summary>
    /// Same rules as GoNext, using the Prev hold and prevState.
    /// </summary>
    public void GoPrev () {
        UINavController cont = GetUINavController ();
        if (!cont.IsTransitioning () && IsCurrentTopNav ()) {
            if (onHold [(int)HELD_ACTIONS.Prev] || onHold [(int)HELD_ACTIONS.All]) {
                changeHeld [(int)HELD_ACTIONS.Prev] = true;
            } else {
                cont.ChangeState (prevState, false);
            }
        }
    }

    /// <summary>
    /// History moves skip the top-nav check, so any UINav under the controller can trigger them.
    /// They are still dropped during transitions and still respect the HistoryBack or All hold.
    /// </summary>
    public void HistoryBack () {
        UINavController cont = GetUINavController ();
        if (!cont.IsTransitioning ()) {
            if (onHold [(int)HELD_ACTIONS.HistoryBack] || onHold [(int)HELD_ACTIONS.All]) {
                changeHeld [(int)HELD_ACTIONS.HistoryBack] = true;
            } else {
                cont.HistoryBack ();
            }
        }
    }

    /// <summary>
    /// Mirror of HistoryBack, using the HistoryForward hold.
    /// </summary>
    public void HistoryForward () {
        UINavController cont = GetUINavController ();
        if (!cont.IsTransitioning ()) {
            if (onHold [(int)HELD_ACTIONS.HistoryForward] || onHold [(int)HELD_ACTIONS.All]) {
                changeHeld [(int)HELD_ACTIONS.HistoryForward] = true;
            } else {
                cont.HistoryForward ();
            }
        }
    }   

    /// <summary>
    /// A held custom-state request is stored as a pending Next that remembers its state, so
    /// releasing it goes to the requested state.
    /// </summary>
    public void GoToState (string state) {
        UINavController cont = GetUINavController ();
        if (!cont.IsTransitioning () && IsCurrentTopNav ()) {
            // Only the All hold defers a custom state; holding Next alone lets it through. A later
            // held GoToState overwrites heldState, so only the last requested state is kept.
            if (onHold [(int)HELD_ACTIONS.All]) {
                heldState = state;
                changeHeld [(int)HELD_ACTIONS.Next] = true;
            } else {
                cont.ChangeState (state, false);
            }
        }
    }

    /// <summary>
    /// Same gating as GoNext, but it asks the controller to pop instead of naming a state.
    /// </summary>
    public void Pop () {
        UINavController cont = GetUINavController ();
        if (!cont.IsTransitioning () && IsCurrentTopNav ()) {
            if (onHold [(int)HELD_ACTIONS.Pop] || onHold [(int)HELD_ACTIONS.All]) {
                changeHeld [(int)HELD_ACTIONS.Pop] = true;
            } else {
                cont.PopState ();
            }
        }
    }

    /// <summary>
    /// Reached through the Animator's SignalTransitionDone message or directly from
    /// TransitionDisplayInternal. stateShown picks which Done callbacks fire before the controller
    /// is told this screen has finished.
    /// </summary>
    public void SignalTransitionDone () {
        UINavController cont = GetUINavController ();

        if (stateShown) {
            DoOnUITransitionInDone ();
        } else {
            DoOnUITransitionOutDone ();
        }

        cont.TransitionDoneFor (this);
    }

    /// <summary>
    /// Hook for subclasses, run by HardReset after held states are cleared and before listeners
    /// receive OnHardReset.
    /// </summary>
    virtual protected void HardResetInternal () {
        
    }

    /// <summary>
    /// Each listener's exception is logged and skipped, so one failing listener does not stop the
    /// rest.
    /// </summary>
    protected void DoOnHardReset () {
        if (activatedObjects != null) {
            activatedObjects.RemoveAll ((System.WeakReference item) => item.Target == null);
            // The loop walks the list itself, so a listener that adds itself here during the
            // loop breaks the enumeration.
            foreach (var item in activatedObjects) {
                UINavActivatedBase act = item.Target as UINavActivatedBase;
                if (act != null) {
                    try {
                        act.OnHardReset (this);
                    } catch (System.Exception e) {
                        Debug.LogException (e);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The Inspector event fires first, then every live listener; exceptions from either are logged
    /// and swallowed so the transition continues.
    /// </summary>
    protected void DoOnUITransitionIn () {
        try {
            uiNavEvents.transitionIn.Invoke ();
        } catch (System.Exception e) {
            Debug.LogException (e, this.gameObject);
        }
        if (activatedObjects != null) {
            activatedObjects.RemoveAll ((System.WeakReference item) => item.Target == null);
            foreach (var item in activatedObjects) {
                UINavActivatedBase act = item.Target as UINavActivatedBase;
                if (act != null) {
                    try {
                        act.OnUITransitionIn (this);
                    } catch (System.Exception e) {
                        Debug.LogException (e);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same order and error handling as DoOnUITransitionIn, for the moment a show finishes; called
    /// from SignalTransitionDone.
    /// </summary>
    protected void DoOnUITransitionInDone () {
        try {
            uiNavEvents.transitionInDone.Invoke ();
        } catch (System.Exception e) {
            Debug.LogException (e, this.gameObject);
        }
        if (activatedObjects != null) {
            activatedObjects.RemoveAll ((System.WeakReference item) => item.Target == null);
            foreach (var item in activatedObjects) {
                UINavActivatedBase act = item.Target as UINavActivatedBase;
                if (act != null) {
                    try {
                        act.OnUITransitionInDone (this);
                    } catch (System.Exception e) {
                        Debug.LogException (e);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Out-stage counterpart, fired from TransitionDisplay when a hide starts, before any
    /// deactivation.
    /// </summary>
    protected void DoOnUITransitionOut () {
        try {
            uiNavEvents.transitionOut.Invoke ();
        } catch (System.Exception e) {
            Debug.LogException (e, this.gameObject);
        }
        if (activatedObjects != null) {
            activatedObjects.RemoveAll ((System.WeakReference item) => item.Target == null);
            foreach (var item in activatedObjects) {
                UINavActivatedBase act = item.Target as UINavActivatedBase;
                if (act != null) {
                    try {
                        act.OnUITransitionOut (this);
                    } catch (System.Exception e) {
                        Debug.LogException (e);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fired from SignalTransitionDone once a hide has finished.
    /// </summary>
    protected void DoOnUITransitionOutDone () {
        try {
            uiNavEvents.transitionOutDone.Invoke ();
        } catch (System.Exception e) {
            Debug.LogException (e, this.gameObject);
        }
        if (activatedObjects != null) {
            activatedObjects.RemoveAll ((System.WeakReference item) => item.Target == null);
            foreach (var item in activatedObjects) {
                UINavActivatedBase act = item.Target as UINavActivatedBase;
                if (act != null) {
                    try {
                        act.OnUITransitionOutDone (this);
                    } catch (System.Exception e) {
                        Debug.LogException (e);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Default completion for screens without an Animator: a hide deactivates the GameObject, and
    /// in both directions the transition is signalled done at once. With an Animator it does
    /// nothing, and completion waits for an animation state to send SignalTransitionDone. An
    /// override that replaces this must call SignalTransitionDone itself, or the Done callbacks and
    /// TransitionDoneFor never run.
    /// </summary>
    virtual protected void TransitionDisplayInternal (bool shown) {
        if (anim == null) {
            if (!shown) {
                try {
                    gameObject.SetActive (shown);
                } catch (System.Exception e) {
                    Debug.LogException (e);
                }
            }
            SignalTransitionDone ();
        }
    }

    /// <summary>
    /// Puts the screen into its hidden state without running a transition. With an Animator, the
    /// object stays active, Shown is cleared and the Reset trigger is set; without one, the object
    /// is simply deactivated. stateShown is cleared, so the next TransitionDisplay(true) counts as
    /// a change.
    /// </summary>
    public void HardReset () {
        if (anim == null) {
            anim = GetComponent<Animator> ();
        }
        if (anim != null) {
            gameObject.SetActive (true);

            anim.SetBool ("Shown", false);
            anim.SetTrigger ("Reset");
        } else {
            gameObject.SetActive (false);
        }

        stateShown = false;
        ClearHeldStates ();
        HardResetInternal ();
        DoOnHardReset ();
    }

    /// <summary>
    /// Ignored when shown already matches stateShown, so the callbacks never fire twice for the
    /// same direction. On show, the GameObject is activated before the In callbacks run. On hide,
    /// this class deactivates the object only in TransitionDisplayInternal, and only when there is
    /// no Animator.
    /// </summary>
    public void TransitionDisplay (bool shown) {
        if (shown != stateShown) {
            ClearHeldStates ();
            stateShown = shown;

            if (shown) {
                try {
                    gameObject.SetActive (true);
                } catch (System.Exception e) {
                    Debug.LogException (e);
                }
                DoOnUITransitionIn ();
            } else {
                DoOnUITransitionOut ();
            }

            if (anim == null) {
                anim = GetComponent<Animator> ();
            }
            if (anim != null) {
                anim.SetBool ("Shown", shown);
            }
            TransitionDisplayInternal (shown);
        }
    }
}
