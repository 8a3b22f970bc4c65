/*
 * Destroys the Animator's GameObject on entering, updating or exiting the attached state, as
 * chosen by destroyOn.
 */
using UnityEngine;

public class Mechanim_DestroyOn : StateMachineBehaviour
{
    /// <summary>
    /// Only the callback matching this value acts; the other two do nothing.
    /// </summary>
    [SerializeField]
    OnEnum destroyOn;
    public enum OnEnum { Enter, Update, Exit };

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (destroyOn == OnEnum.Enter)
        {
            // Destroy is deferred to the end of the frame, not immediate.
            Destroy(animator.gameObject);
        }
    }
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (destroyOn == OnEnum.Update)
        {
            Destroy(animator.gameObject);
        }
    }
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (destroyOn == OnEnum.Exit)
        {
            Destroy(animator.gameObject);
        }
    }
}
