/*
 * Makes a UI Button trigger the UINav navigation action chosen by mode. Normally Awake hooks
 * DoClick into the Button's onClick. With waitForAnimationDoClick set, DoClick runs only when
 * something calls it or sends the DoClick message, such as UINavAnimatorDoClick. A global button
 * acts on its controller's current top screen; an ordinary button acts on the UINav enclosing it
 * in the hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;
[RequireComponent(typeof(Button))]
public class UINavButton : MonoBehaviour {

    public enum MODE {
        Next = 0,
        Prev = 1,
        Pop = 2,
        IdleTimeOut = 3,
        CustomState = 4,
        HistoryBack = 5,
        HistoryForward = 6
    }

    public MODE mode;
    [Tooltip ("Custom state to switch to when Mode==CustomState")]
    public string customState;
    [Tooltip ("true: Don't automatically hook into Button.onClick. An animation state must have UINavAnimatorDoClick to activate. Or some other script must call DoClick() or send the DoClick message")]
    public bool waitForAnimationDoClick;
    public bool globalButton;
    [Tooltip("For when globalButton is enabled")]
    public UINavController directUINavController;

    /// <summary>
    /// The global path resolves the screen through the controller, so the button can live outside
    /// the screen it drives.
    /// </summary>
    public void DoClick () {
        if (globalButton) {
            if (directUINavController != null) {
                UINav nav = directUINavController.GetCurrentTopNavEntry ();
                if (nav != null) {
                    switch (mode) {
                    case MODE.Next:   
                        nav.GoNext ();
                        break;
                    case MODE.Prev:   
                        nav.GoPrev ();
                        break;
                    case MODE.Pop:   
                        nav.Pop ();
                        break;
                    case MODE.IdleTimeOut:   
                        nav.IdleTimeOut ();
                        break;
                    case MODE.CustomState:   
                        nav.GoToState (customState);
                        break;
                    case MODE.HistoryBack:   
                        nav.HistoryBack ();
                        break;
                    case MODE.HistoryForward:   
                        nav.HistoryForward ();
                        break;
                    }
                } else {
                    // With no top screen, only custom states and history moves act, directly on
                    // the controller; Next, Prev, Pop and IdleTimeOut have no case here and do
                    // nothing.
                    switch (mode) {
                    case MODE.CustomState:   
                        directUINavController.ChangeState (customState, false);
                        break;
                    case MODE.HistoryBack:   
                        directUINavController.HistoryBack ();
                        break;
                    case MODE.HistoryForward:   
                        directUINavController.HistoryForward ();
                        break;
                    }
                }
            } else {
                Debug.LogError ("No global UINavController for this object", gameObject);
            }
        } else {
            // The local path uses the static helpers, which walk up from this button to the
            // nearest UINav and log an error if there is none.
            switch (mode) {
            case MODE.Next:   
                UINav.GoNext (gameObject);
                break;
            case MODE.Prev:   
                UINav.GoPrev (gameObject);
                break;
            case MODE.Pop:   
                UINav.Pop (gameObject);
                break;
            case MODE.IdleTimeOut:   
                UINav.IdleTimeOut (gameObject);
                break;
            case MODE.CustomState:   
                UINav.GoToState (gameObject, customState);
                break;
            case MODE.HistoryBack:   
                UINav.HistoryBack (gameObject);
                break;
            case MODE.HistoryForward:   
                UINav.HistoryForward (gameObject);
                break;
            }
        }
    }

    /// <summary>
    /// The controller is looked up only when none was assigned in the Inspector. The onClick
    /// listener is added once here, so changing waitForAnimationDoClick afterwards does not affect
    /// it.
    /// </summary>
    void Awake () {
        if (globalButton && directUINavController == null) {
            directUINavController = UINavController.GetUINavControllerFor (gameObject);
        }
        Button button = GetComponent<Button> ();
        // RequireComponent normally guarantees a Button; adding one here covers the case where it
        // is still missing.
        if (button == null) {
            button = gameObject.AddComponent<Button> ();
        }
        if (button != null) {
            if (!waitForAnimationDoClick) {
                button.onClick.AddListener (DoClick);
            }
        } else {
            Debug.LogError ("No UI.Button");
        }
    }
}
