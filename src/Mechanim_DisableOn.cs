/*
 * Deactivates the Animator's GameObject on entering, updating or exiting the attached state, as
 * chosen by disableOn; unlike destroying, the object can be reactivated later.
 */
using UnityEngine;

public class Mechanim_DisableOn : StateMachineBehaviour
{
    [SerializeField]
    OnEnum disableOn;
    public enum OnEnum { Enter, Update, Exit };

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (disableOn == OnEnum.Enter)
        {
            // Deactivating the object also stops its Animator, so no further state callbacks run
            // while it is inactive.
            animator.gameObject.SetActive(false);
        }
    }
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (disableOn == OnEnum.Update)
        {
            animator.gameObject.SetActive(false);
        }
    }
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (disableOn == OnEnum.Exit)
        {
            animator.gameObject.SetActive(false);
        }
    }
}
