/*
 * Runs damage assignment for an event effect, where the player picks targets but never picks
 * sources. Initialize prepares the two popups and hands over to Refresh. Refresh sets up the
 * shared AssignDamageState on first use, activates the input mode with a per-object state
 * evaluator, updates the popups and the apply button, and rebinds the action delegates declared on
 * AssignDamageInput to closures over its current arguments. Each user action changes the state and
 * then asks the card system to rerun Refresh, so the UI and delegates are rebuilt after every
 * step. With more than one source the effect runs as rain of fire, where each target click
 * consumes one source and caches its assignments.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using EpicServerCore;

/// <summary>
/// Replaces Initialize and Refresh of AssignDamageInput. The inherited entry points such as
/// TargetClick, DragAndDropAssignDamage and CardAssignDamagePlus dispatch into the delegates that
/// this Refresh binds.
/// </summary>
public class AssignDamageEventInput : AssignDamageInput
{
    public AssignDamageEventInput() {
    }

    /// <summary>
    /// Unlike the base Initialize, applying starts disabled and the combat scrollers are not
    /// refreshed. The popup is anchored at the bottom and shows the effect's source name and
    /// description. Whether onCancel is null is passed on to the popup as hasCancel.
    /// </summary>
    public override System.IDisposable Initialize(
        QualeniaCardSystem cardSystem,
        AssignDamageEffectInfo effect,
        AssignDamageState assignDamageState,
        System.Action<IEnumerable<DamageAssignment>> onApply,
        System.Action onCancel = null,
        InputFilter inputFilter = null,
        System.Func<GameObject, string> customEvaluator = null
    ) {
        com.belvaro.QualeniaLogger.LogWarning("#inputs# [AssignDamageEventInput] [Initialize]");
        // to avoid bugs where cards stay on damage without assigments, because Controller ReactionController script tried make damage after all turn finished
        Battleboard.Instance.cardSystem.animController.Add(new  DelegateAnim(() => {
            CardsSystemManager.Instance.EnableObjects(1f);
        }));
        // Set before Refresh so that the first setup pass already sees the state as an event.
        assignDamageState.isEvent = true;
        bool hasCancel = onCancel != null;
        assignDamagePhasePopup.Init(this, true, hasCancel);
        assignDamagePhasePopup.AllowApplyStatus(false);
        assignDamagePhasePopup.anchorsReparenter.Reparent("bottom");
        assignDamagePhasePopup.title.text = effect.SourceName;
        assignDamagePhasePopup.description.text = effect.Description;
        cardAssignDamagePopup.Init(this);
        // The returned IDisposable is the input mode, as Refresh returns it.
        return Refresh(cardSystem, effect, assignDamageState, onApply, onCancel, inputFilter, customEvaluator);
    }

    public override System.IDisposable Refresh(
        QualeniaCardSystem cardSystem,
        AssignDamageEffectInfo effect,
        AssignDamageState assignDamageState,
        System.Action<IEnumerable<DamageAssignment>> onApply,
        System.Action onCancel = null,
        InputFilter inputFilter = null,
        System.Func<GameObject, string> customEvaluator = null
    ) {
        // Setup
        if (!assignDamageState.IsInited || assignDamageState.sourceDamageAssigmentObjects == null || assignDamageState.targetDamageAssigmentObjects == null) {
            // Setup runs when the state was never initialised, or when Clean has nulled its
            // manager dictionaries. Besides Init, it resets the rain-of-fire bookkeeping. Unlike
            // the base class, no AutoAssign is done here.
            List<GameObject> dropZones = new List<GameObject>();
            assignDamageState.Init(effect, out dropZones);
            dragAssignDamage.dropZones = dropZones.ToArray();
            // Rain of fire is chosen by source count. One source uses the normal flow of selecting
            // a target and assigning damage. Two or more sources route target clicks and drops to
            // RainOfFireTargetClick.
            assignDamageState.isItRainOfFire = effect.Sources.Count > 1;
            assignDamageState.assignedDamage = new Dictionary<GameObject, List<DamageAssignment>>();
            assignDamageState.disabledTargetObjects = new List<GameObject>();
            assignDamageState.usedEventSources = 0;
        }

        // Update Input
        if (customEvaluator != null) {
            inputMode.Activate(cardSystem, customEvaluator);
        } else {
            // The default evaluator checks in order, so a selected object keeps its Selected state
            // even when it also holds damage. Objects that are neither selected nor known targets
            // fall through to EvaluateStateCard, or to NotViewable when they have no card view.
            inputMode.Activate(cardSystem, o => {
                if (assignDamageState.selectedSource == o) return "SelectedSource";
                if (assignDamageState.selectedTarget == o) return "SelectedTarget";
                if (assignDamageState.targetDamageAssigmentObjects != null) {
                    if (assignDamageState.TargetDamage(o) > 0) return "TargetHasDamage";
                    if (assignDamageState.targetDamageAssigmentObjects.ContainsKey(o)) return "Target";
                }
                ViewCard viewCard = Battleboard.Instance.GetViewCardByGameObject(o);
                if (viewCard == null || viewCard.Card == null) {
                    return "NotViewable";
                }
                return EvaluateStateCard(effect, viewCard, inputFilter);
            });
        }
        // Update UI
        if (assignDamageState.selectedSource != null && assignDamageState.selectedTarget != null) {
            // Only one of the two popups is visible after this branch. ShowTargetsOfSourceVisual
            // below may switch them again.
            assignDamagePhasePopup.HideInstantly();
            cardAssignDamagePopup.ShowInstantly();
            cardAssignDamagePopup.UpdateData(assignDamageState);
            cardAssignDamagePopup.anchorsReparenter.Reparent("bottom");
        } else {
            assignDamagePhasePopup.ShowInstantly();
            cardAssignDamagePopup.HideInstantly();
        }
        if (assignDamageState.selectedSource != null) {
            ShowTargetsOfSourceVisual(assignDamageState);
        }
        // AllowApply Check
        if (assignDamageState.isItRainOfFire) {
            // In rain of fire, Apply is enabled only once every source has been consumed. For
            // example, with three sources it stays disabled until usedEventSources reaches 3.
            // Otherwise the base check compares assigned damage with available damage.
            assignDamagePhasePopup.AllowApplyStatus(assignDamageState.usedEventSources >= effect.Sources.Count);
        } else {
            CheckIfAllDamageIsAssigned(assignDamageState, inputFilter);
        }

        // Setup actions
        _applyAction = () => {
            // In rain of fire the list comes from the assignedDamage cache, because
            // RainOfFireTargetClick destroys the source managers after each pick. Otherwise it is
            // read from the live source managers. A filter validator returning false stops here
            // silently, without calling onApply.
            List<DamageAssignment> damageAssignments = new List<DamageAssignment>();

            if (assignDamageState.isItRainOfFire) {
                foreach (KeyValuePair<GameObject, List<DamageAssignment>> kvp in assignDamageState.assignedDamage) {
                    foreach (DamageAssignment da in kvp.Value) {
                        Battleboard.Instance.Logger.Log("#inputs# [Apply] source {0}, target {1}, damage {2} ", da.SourceId, da.TargetId, da.Damage);
                        damageAssignments.Add(da);
                    }
                }
            } else {
                foreach (KeyValuePair<GameObject, SourceDamageAssignmentManager> dm in assignDamageState.sourceDamageAssigmentObjects)
                    damageAssignments.AddRange(dm.Value.DamageAssignmentList);
            }
            
            if (inputFilter != null && inputFilter.InputFilterValidator != null && !inputFilter.InputFilterValidator(damageAssignments)) 
                return;
            onApply(damageAssignments);
        };

        // _sourceClickAction is null for event (event doesn't allow selecting sources)

        _targetClickAction = o => {
            // Clicks on objects listed in disabledTargetObjects are ignored entirely, and no
            // refresh is scheduled.
            if (assignDamageState.disabledTargetObjects.Contains(o)) {
                return;
            }
            if (assignDamageState.isItRainOfFire) {
                // The result is written back to the captured state variable, so the other closures
                // from this Refresh see the same instance.
                assignDamageState = RainOfFireTargetClick(o, assignDamageState, effect);
            } else {
                // Clicking the selected target again clears the selection.
                assignDamageState.selectedTarget = (assignDamageState.selectedTarget == o) ? null : o;
            }
            // Every action ends by scheduling Refresh through the card system, which rebinds all
            // these delegates with the same arguments.
            cardSystem.RefreshInputMode(() => Refresh(cardSystem, effect, assignDamageState, onApply, onCancel, inputFilter, customEvaluator));
        };

        _dragAndDropAction = o => {
            // o is the dragged source object. When it has no free damage left nothing is assigned,
            // but the drag is still ended and the target selection cleared.
            int sfdl = assignDamageState.GetSourceFreeDamageLeft(o);
            if (sfdl > 0) {
                if (assignDamageState.isItRainOfFire) {
                    // In rain of fire a drop is handled like a click on the drop zone, which
                    // assigns from the first source manager rather than from o.
                    assignDamageState = RainOfFireTargetClick(dragAssignDamage.activeDropZone, assignDamageState, effect);
                } else {
                    assignDamageState.AssignDamageToTarget(dragAssignDamage.activeDropZone, o, false);
                }
            }
            dragAssignDamage.activeDropZone = null;
            dragAssignDamage.OnDragEnd();
            assignDamageState.selectedTarget = null;
            cardSystem.RefreshInputMode(() => Refresh(cardSystem, effect, assignDamageState, onApply, onCancel, inputFilter, customEvaluator));
        };

        _resetAction = withRefresh => 
        {
            // Unlike the base reset, the manager objects are destroyed and rebuilt through Init.
            // The rain-of-fire cache, disabled targets and source counter are cleared as well.
            assignDamageState.sourceDamageAssigmentObjects.Values.ToList().ForEach(s => {
                Destroy(s.gameObject);
            });
            assignDamageState.targetDamageAssigmentObjects.Values.ToList().ForEach(t => {
                Destroy(t.gameObject);
            });
            assignDamageState.assignedDamage = new Dictionary<GameObject, List<DamageAssignment>>();
            assignDamageState.disabledTargetObjects = new List<GameObject>();
            assignDamageState.usedEventSources = 0;
            List<GameObject> dropZones = new List<GameObject>();
            assignDamageState.Init(effect, out dropZones);
            dragAssignDamage.dropZones = dropZones.ToArray();

            if (withRefresh) {
                cardSystem.RefreshInputMode(() => Refresh(cardSystem, effect, assignDamageState, onApply, onCancel, inputFilter, customEvaluator));
            }
        };

        _plusAction = () => {
            assignDamageState.Plus();
            cardSystem.RefreshInputMode(() => Refresh(cardSystem, effect, assignDamageState, onApply, onCancel, inputFilter, customEvaluator));
        };

        _minusAction = () => {
            assignDamageState.Minus();
            cardSystem.RefreshInputMode(() => Refresh(cardSystem, effect, assignDamageState, onApply, onCancel, inputFilter, customEvaluator));
        };

        _doneAction = () => {
            assignDamageState.selectedTarget = null;
            cardSystem.RefreshInputMode(() => Refresh(cardSystem, effect, assignDamageState, onApply, onCancel, inputFilter, customEvaluator));
        };

        _cancelAction = () => {
            if (onCancel != null) {
                // Reset runs without a refresh, so the rebuilt state is left for onCancel to
                // handle.
                _resetAction(false);
                onCancel();
            } else {
                Battleboard.Instance.Logger.LogWarning("#inputs# [SelectTargetForEffectInput] onCancel action is null");
            }
        };

        // Clean acts on this stored state, so RainOfFireTargetClick relies on it being the same
        // object the closures hold.
        _lastAssignDamageState = assignDamageState;

        return inputMode;
    }

    /// <summary>
    /// Logs, then runs the cancel delegate bound by the latest Refresh.
    /// </summary>
    private void Cancel() {
        Battleboard.Instance.Logger.Log("#inputs# [Cancel]");
        _cancelAction();
    }

    /// <summary>
    /// Consumes one source per rain-of-fire click. It assigns damage from the first source to o,
    /// caches every non-empty assignment list by target, and destroys the managers through Clean.
    /// It then rebuilds them through Init and counts the source as used. It returns the same state
    /// instance it received.
    /// </summary>
    private AssignDamageState RainOfFireTargetClick(GameObject o, AssignDamageState assignDamageState, AssignDamageEffectInfo effect) {
        // With no source managers the click does nothing, and no source is counted as used.
        if (assignDamageState.sourceDamageAssigmentObjects.Count == 0) {
            return assignDamageState;
        }
        // Only the first key in the dictionary is used as the source for this click.
        GameObject source = assignDamageState.sourceDamageAssigmentObjects.Keys.First();
        int sfdl = assignDamageState.GetSourceFreeDamageLeft(source);
        if (sfdl > 0) {
            // When the source has no free damage left, nothing new is assigned, but the source is
            // still cached and counted below.
            assignDamageState.AssignDamageToTarget(o, source, true);
        }

        // cache result of the event effect
        foreach(KeyValuePair<GameObject, SourceDamageAssignmentManager> kvp in assignDamageState.sourceDamageAssigmentObjects) {
            // Keyed by the target of the first assignment; an empty list is skipped, and a
            // target chosen twice would throw on Add because of the duplicate key.
            if (kvp.Value.DamageAssignmentList.Count == 0) continue;
            GameObject target = assignDamageState.GetTargetByDamageAssignment(kvp.Value.DamageAssignmentList[0]);
            assignDamageState.assignedDamage.Add(target, kvp.Value.DamageAssignmentList);
        }

        // reset damage assignment list
        Clean();
        // Clean has just destroyed the managers and nulled both dictionaries. Init is run again so
        // the state has managers and drop zones before the next Refresh.
        assignDamageState.usedEventSources++;
        List<GameObject> dropZones = new List<GameObject>();
        assignDamageState.Init(effect, out dropZones);
        dragAssignDamage.dropZones = dropZones.ToArray();
        // Once the last source is used, clearing selectedSource stops the next Refresh from
        // calling ShowTargetsOfSourceVisual.
        if (assignDamageState.usedEventSources == effect.Sources.Count) {
            assignDamageState.selectedSource = null;
        }
        
        return assignDamageState;
    }
}
