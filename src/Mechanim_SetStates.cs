/*
 * Writes configured Animator parameters (bools, triggers, ints) when the attached state is
 * entered, updated or exited. Awake sorts each StateTarget into one of three lists by its on
 * value, so each state callback walks only its own list and hands every entry to SetValues, which
 * picks the Animator call by type.
 */
using System.Collections.Generic;
using UnityEngine;

public class Mechanim_SetStates : StateMachineBehaviour
{
    [SerializeField]
    StateTarget[] stateTargets;
    bool initialized;
    List<StateTarget> enterTargets = new List<StateTarget>();
    List<StateTarget> updateTargets = new List<StateTarget>();
    List<StateTarget> exitTargets = new List<StateTarget>();

    /// <summary>
    /// One parameter write: target is the parameter name; newState serves bools and triggers,
    /// newInt only ints.
    /// </summary>
    [System.Serializable]
    public class StateTarget
    {
        public string target;
        public TypeEnum type;
        public OnEnum on;
        public bool newState;
        public int newInt;

        public enum OnEnum { enter, update, exit }
        public enum TypeEnum { isBool, isTrigger, isInt }
    }
    /// <summary>
    /// Changing the array or an entry's on value after Awake does not re-sort the lists.
    /// </summary>
    void Awake()
    {
        for (int i = 0; i < stateTargets.Length; i++)
        {
            switch (stateTargets[i].on)
            {
                case StateTarget.OnEnum.enter:
                    enterTargets.Add(stateTargets[i]);
                    break;
                case StateTarget.OnEnum.update:
                    updateTargets.Add(stateTargets[i]);
                    break;
                case StateTarget.OnEnum.exit:
                    exitTargets.Add(stateTargets[i]);
                    break;
            }
        }
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        for (int i = 0; i < enterTargets.Count; i++)
        {
            SetValues(enterTargets[i], animator);
        }
    }
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        for (int i = 0; i < updateTargets.Count; i++)
        {
            // Runs each frame in the state, so triggers here are re-set every frame.
            SetValues(updateTargets[i], animator);
        }
    }
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        for (int i = 0; i < exitTargets.Count; i++)
        {
            SetValues(exitTargets[i], animator);
        }
    }

    void SetValues(StateTarget stateTarget, Animator _anim)
    {
        switch (stateTarget.type)
        {
            case StateTarget.TypeEnum.isBool:
                _anim.SetBool(stateTarget.target, stateTarget.newState);
                break;
            case StateTarget.TypeEnum.isTrigger:
                // For triggers, newState true fires it and false clears a pending one; e.g.
                // newState false on exit cancels a trigger set but not yet consumed.
                if (stateTarget.newState)
                {
                    _anim.SetTrigger(stateTarget.target);
                }
                else
                {
                    _anim.ResetTrigger(stateTarget.target);
                }
                break;
            case StateTarget.TypeEnum.isInt:
                _anim.SetInteger(stateTarget.target, stateTarget.newInt);
                break;
        }
    }
}
