/*
 * Animator state behaviour that sends SignalTransitionDone to the components on the animator's own
 * GameObject when its state is entered or exited, as messageOn selects. A UINav on that object
 * then finishes its transition; if nothing receives the message, nothing happens.
 */
using UnityEngine;

public class UINavAnimatorTransitionDone : StateMachineBehaviour {
    public enum onEnum {
        enter,
        exit
    }

    [SerializeField]
    private onEnum messageOn;

    override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (messageOn == onEnum.enter) {
            animator.gameObject.SendMessage ("SignalTransitionDone", SendMessageOptions.DontRequireReceiver);
        }
    }

    override public void OnStateExit (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (messageOn == onEnum.exit) {
            animator.gameObject.SendMessage ("SignalTransitionDone", SendMessageOptions.DontRequireReceiver);
        }
    }
}
