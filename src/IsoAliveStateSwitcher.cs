/*
 * An animator state behaviour that sets an IsoAlive on the iso field to a given state. Both
 * callbacks look the object up by changingIsoName and call SetState with stateName. Nothing
 * happens when the field controller is missing, when no object has that name, or when the object
 * is not an IsoAlive.
 */
using UnityEngine;

public class IsoAliveStateSwitcher : StateMachineBehaviour
{
    [SerializeField]
    private string changingIsoName;

    [SerializeField]
    private string stateName;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null || animator.gameObject == null)
        {
            return;
        }

        if (BaseIsoFieldController.Instance != null)
        {
            // The lookup is repeated on every entry, so an object that appears later is still
            // found.
            var myObject = BaseIsoFieldController.Instance.GetIsoFieldObjectByName(changingIsoName) as IsoAlive;
            if (myObject != null)
            {
                myObject.SetState(stateName);
            }
        }
    }

    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        if (animator == null || animator.gameObject == null)
        {
            return;
        }

        // Calls the base handler before the lookup, which OnStateEnter does not do.
        base.OnStateMachineEnter(animator, stateMachinePathHash);

        if (BaseIsoFieldController.Instance != null)
        {
            var myObject = BaseIsoFieldController.Instance.GetIsoFieldObjectByName(changingIsoName) as IsoAlive;
            if (myObject != null)
            {
                myObject.SetState(stateName);
            }
        }
    }
}
