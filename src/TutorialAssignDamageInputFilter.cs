/*
 * Checks submitted damage assignments against a required list, where each expected source, target
 * and amount must match its own assignment. On success it can advance the tutorial by itself
 * shortly afterwards.
 */
using EpicServerCore;
using System.Collections.Generic;
using UnityEngine;

using EpicTutorial;


public class TutorialAssignDamageInputFilter : MonoBehaviour, ITutorialInputValidator {
    public List<TutorialAssignDamage> assignedDamageCheck;
    [TextArea(5, 10)]
    public string helpMessage;
    public bool automoveToNextStep;

    #region ITutorialInputValidator

    public string HelpMessage { get { return helpMessage; } }

    public bool Validate(object data) {
        var assignedDamage = data as List<DamageAssignment>;

        foreach (var damage in assignedDamageCheck) {
            if (!IsDamageAssigned(damage, assignedDamage)) {
                return false;
            }
        }

        // Invoked by name 0.05 seconds later, so ValidateInputApply stops the current step before
        // NextStep runs.
        if (automoveToNextStep) { Invoke("StartNextStep", 0.05f); }
        return true;
    }

    public void StartNextStep() {
        TutorialController.Instance.NextStep();
    }

    #endregion

    #region Private

    /// <summary>
    /// IsDamageAssigned
    /// </summary>
    private bool IsDamageAssigned(TutorialAssignDamage damageCheck, List<DamageAssignment> damageAssignment) {
        // Cards are compared by StringId. A matched assignment is removed from the caller's list
        // so that it cannot satisfy a second check; two checks for 2 damage from the same card
        // need two assignments. Returning right after Remove stops the loop over the changed list.
        foreach (DamageAssignment assignment in damageAssignment) {
            var sourceCard = Battleboard.Instance.GetCardById(assignment.SourceId).StringId;
            var targetCard = Battleboard.Instance.GetCardById(assignment.TargetId).StringId;
            var damage = assignment.Damage;
            if (damageCheck.sourceCard == sourceCard && damageCheck.targetCard == targetCard && damageCheck.assignedDamage == damage) {
                damageAssignment.Remove(assignment);
                return true;
            }
        }

        return false;
    }

    #endregion
}
