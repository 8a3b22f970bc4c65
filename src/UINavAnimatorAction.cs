/*
 * Animator state behaviour that, on entering its state, forwards the chosen navigation action
 * through the static UINav helpers. The helpers look for the UINav on the animator's GameObject or
 * its nearest ancestor and log an error if there is none.
 */
using UnityEngine;

public class UINavAnimatorAction : StateMachineBehaviour {

    /// <summary>
    /// Numbering differs from UINav.HELD_ACTIONS (IdleTimeOut is 3 here, Idle is 5 there), so
    /// values cannot be cast between the two enums.
    /// </summary>
    public enum Action {
        Next = 0,
        Prev = 1,
        Pop = 2,
        IdleTimeOut = 3,
        HistoryBack = 4,
        HistoryForward = 5
    }

    public Action action;

    override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        switch (action) {
        case Action.Next:   
            UINav.GoNext (animator.gameObject);
            break;
        case Action.Prev:   
            UINav.GoPrev (animator.gameObject);
            break;
        case Action.Pop:   
            UINav.Pop (animator.gameObject);
            break;
        case Action.IdleTimeOut:   
            UINav.IdleTimeOut (animator.gameObject);
            break;
        case Action.HistoryBack:   
            UINav.HistoryBack (animator.gameObject);
            break;
        case Action.HistoryForward:   
            UINav.HistoryForward (animator.gameObject);
            break;
        }
    }
}
