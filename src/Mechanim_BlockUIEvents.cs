/*
 * Disables the EventSystems found in Awake while the Animator is in the attached state, blocking
 * UI input, and re-enables them on exit.
 */
using UnityEngine;

public class Mechanim_BlockUIEvents : StateMachineBehaviour
{
    /// <summary>
    /// Filled once in Awake, so EventSystems created later are left alone.
    /// </summary>
    UnityEngine.EventSystems.EventSystem[] systems;

    void Awake()
    {
        systems = GameObject.FindObjectsOfType(typeof(UnityEngine.EventSystems.EventSystem)) as UnityEngine.EventSystems.EventSystem[];
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        SystemsState(false);
    }
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        SystemsState(false);
    }
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Exit enables all of them, including any disabled before entry.
        SystemsState(true);
    }

    void SystemsState(bool _state)
    {
        for (int i = 0; i < systems.Length; i++)
        {
            systems[i].enabled = _state;
        }
    }
}
