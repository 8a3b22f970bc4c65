/*
 * Calls the method named message on the Animator's GameObject's scripts on entering, updating or
 * exiting the attached state, per triggerOn.
 */
using UnityEngine;

public class Mechanim_SendMessage : StateMachineBehaviour
{
    [SerializeField]
    string message;
    [SerializeField]
    OnEnum triggerOn;
    public enum OnEnum { Enter, Update, Exit };

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (triggerOn == OnEnum.Enter)
        {
            // DontRequireReceiver means a name no component implements is silently ignored instead
            // of logging an error.
            animator.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        }
    }
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (triggerOn == OnEnum.Update)
        {
            // With Update this fires every frame the state is active.
            animator.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        }
    }
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (triggerOn == OnEnum.Exit)
        {
            animator.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        }
    }
}
