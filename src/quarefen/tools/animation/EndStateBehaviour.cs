// In-house framework: put on an animator state, it tells the AnimatorEventHandler beside the Animator
// when that state ends.
using UnityEngine;

namespace quarefen.tools.animation
{
    public class EndStateBehaviour : StateMachineBehaviour
    {
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.GetComponent<AnimatorEventHandler>().EndState(stateInfo.shortNameHash);
        }
    }
}
