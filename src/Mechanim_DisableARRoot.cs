/*
 * Runs when the animator enters this state: calls MapPlacementControl's DisableRoot, if an
 * instance exists.
 */
using UnityEngine;

public class Mechanim_DisableARRoot: StateMachineBehaviour
{
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (MapPlacementControl.Instance) {
            MapPlacementControl.Instance.DisableRoot();
        }
    }
}
