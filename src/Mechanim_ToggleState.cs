/*
 * Flips the animator bool named by boolState each time this state is entered.
 */
using UnityEngine;

public class Mechanim_ToggleState : StateMachineBehaviour
{
    [SerializeField]
    private string boolState;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool(boolState, !animator.GetBool(boolState));
    }
}
