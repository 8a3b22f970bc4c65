/*
 * On leaving its state, sends DoClick to the animator's GameObject, where a UINavButton can
 * receive it; a missing receiver is not an error.
 */
using UnityEngine;
using UnityEngine.UI;

public class UINavAnimatorDoClick : StateMachineBehaviour {

    override public void OnStateExit (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        animator.gameObject.SendMessage ("DoClick", SendMessageOptions.DontRequireReceiver);
    }
}
