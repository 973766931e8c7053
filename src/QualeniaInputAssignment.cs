using System.Linq;
using UnityEngine;

/// <summary>
/// What an object does in an input mode: assigning it to a target hands the target's event
/// trigger the handlers (click, drag) found on this assignment's object. The assignment's object
/// name is the state it stands for.
/// </summary>
public class QualeniaInputAssignment : MonoBehaviour
{
    public GameObject target;

    public virtual void Assign()
    {
        if (target == null) return;
        var trigger = target.GetComponent<FlexEventTrigger>() ?? target.GetComponentInChildren<FlexEventTrigger>();
        if (trigger != null)
        {
            trigger.triggers = GetComponents<MonoBehaviour>().Where(m => m is IFlexHandler).ToArray();
        }
    }
}
