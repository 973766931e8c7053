/*
 * Base input component for assigning combat damage from source cards to targets. Initialize shows
 * the phase popup, hides the per-card popup, refreshes both combat scrollers and calls Refresh.
 * Refresh initialises the AssignDamageState when needed, activates the input mode with an
 * evaluator that gives each object a state name, and updates the popups and the apply button. It
 * then rebinds the action delegates as closures over its arguments. Public entry points such as
 * SourceClick or CardAssignDamagePlus only log and invoke those delegates. Each delegate changes
 * the state and schedules Refresh again, so the entry points work only after a Refresh has run.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using EpicServerCore;

public class AssignDamageInput : MonoBehaviour
{
    /// <summary>
    /// Returned by Initialize and Refresh as the IDisposable for the input session.
    /// </summary>
    public QualeniaInputMode inputMode;

    public AssignDamagePhasePopup assignDamagePhasePopup;
    public CardAssignDamagePopup cardAssignDamagePopup;
	/// <summary>
	/// Receives the drop zones produced by AssignDamageState.Init. Its activeDropZone is the target
	/// of a drag-and-drop assignment.
	/// </summary>
	public DragHandler dragAssignDamage;

    /// <summary>
    /// These delegates are rebound on every Refresh. Each one captures that call's state,
    /// callbacks, filter and evaluator.
    /// </summary>
    protected Action _applyAction;
    protected Action<bool> _resetAction;
    protected Action<GameObject> _targetClickAction;
    /// <summary>
    /// Private, so subclasses cannot bind it. Only the base Refresh sets it.
    /// </summary>
    private Action<GameObject> _sourceClickAction;
    protected Action<GameObject> _dragAndDropAction;
    protected Action _plusAction;
    protected Action _minusAction;
    protected Action _doneAction;
    protected Action _cancelAction;
    protected Action<InputFilter> _updateInputFilterAction;

    /// <summary>
    /// Holds the state of the latest Refresh, and Clean operates on it.
    /// </summary>
    protected AssignDamageState _lastAssignDamageState;

    public AssignDamageInput() {
    }

    /// <summary>
    /// The phase popup is shown and the per-card popup hidden before Refresh. Refresh then decides
    /// which popup stays visible.
    /// </summary>
    public virtual System.IDisposable Initialize(
        QualeniaCardSystem cardSystem,
        AssignDamageEffectInfo effect,
        AssignDamageState assignDamageState,
        System.Action<IEnumerable<DamageAssignment>> onApply,
        System.Action onCancel = null,
        InputFilter inputFilter = null, 
        System.Func<GameObject, string> customEvaluator = null)
    {
        com.belvaro.QualeniaLogger.LogWarning("#inputs# [AssignDamageInput] [StartInput]");

        bool hasCancel = onCancel != null;

        assignDamagePhasePopup.Init(this, true, hasCancel);
        assignDamagePhasePopup.ShowInstantly();
        
        cardAssignDamagePopup.Init(this);
        cardAssignDamagePopup.HideInstantly();

        // to handle case when single target has objects with ViewCard and ViewCardList scripts at same time
        Battleboard.Instance.cardSystem.GetScroller("Player.Combat").Refresh(-1f);
        Battleboard.Instance.cardSystem.GetScroller("Opp.Combat").Refresh(-1f);

        return Refresh(cardSystem, effect, assignDamageState, onApply, onCancel, inputFilter, customEvaluator);
    }

    public virtual System.IDisposable Refresh(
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
            List<GameObject> dropZones = new List<GameObject>();
            assignDamageState.Init(effect, out dropZones);
            dragAssignDamage.dropZones = dropZones.ToArray();

            // AutoAssign runs only during this first setup, and is skipped while the tutorial is
            // active.
            if (!EpicTutorial.TutorialController.Instance.IsActive)
                assignDamageState.AutoAssign(effect);
        }

        // Update Input
        if (customEvaluator != null) {
            inputMode.Activate(cardSystem, customEvaluator);
        } else {
            // Checks run in order: selection first, then targets with damage, then known targets,
            // and only then the card-based evaluation. A selected target that holds damage
            // therefore reports SelectedTarget.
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
            assignDamagePhasePopup.HideInstantly();
            cardAssignDamagePopup.ShowInstantly();
            cardAssignDamagePopup.UpdateData(assignDamageState);
        } else {
            assignDamagePhasePopup.ShowInstantly();
            cardAssignDamagePopup.HideInstantly();
        }

        // With a source selected, target visuals are updated and the popup choice may be
        // overridden.
        if (assignDamageState.selectedSource != null) {
            ShowTargetsOfSourceVisual(assignDamageState);
        }
        // AllowApply Check
        CheckIfAllDamageIsAssigned(assignDamageState, inputFilter);

        // Setup actions
        _applyAction = () => {
            // Collects assignments from every source manager. A filter validator that returns
            // false stops the apply without calling onApply.
            List<DamageAssignment> damageAssignments = new List<DamageAssignment>();
            foreach (KeyValuePair<GameObject, SourceDamageAssignmentManager> dm in assignDamageState.sourceDamageAssigmentObjects)
                damageAssignments.AddRange(dm.Value.DamageAssignmentList);
            if (inputFilter != null && inputFilter.InputFilterValidator != null && !inputFilter.InputFilterValidator(damageAssignments)) 
                return;
            onApply(damageAssignments);
        };

        // Clicking the source that is already selected returns without scheduling a refresh.
        _sourceClickAction = o => {
            if (assignDamageState.selectedSource == o) 
                return;

            assignDamageState.selectedSource = o;
            cardSystem.RefreshInputMode(() => Refresh(cardSystem, effect, assignDamageState, onApply, onCancel, inputFilter, customEvaluator));
        };

        _targetClickAction = o => {
            // Clicking the selected target again clears the selection.
            if (assignDamageState.selectedTarget == o) {
                assignDamageState.selectedTarget = null;
            } else {
                assignDamageState.selectedTarget = o;
            }
            cardSystem.RefreshInputMode(() => Refresh(cardSystem, effect, assignDamageState, onApply, onCancel, inputFilter, customEvaluator));
        };

        _dragAndDropAction = o => {
            // o is the dragged source card. After the drop it becomes the selected source even if
            // nothing was assigned, and the target selection is cleared.
            int sfdl = assignDamageState.GetSourceFreeDamageLeft(o);
            if (sfdl > 0) {
                assignDamageState.AssignDamageToTarget(dragAssignDamage.activeDropZone, o, false);
            }
            dragAssignDamage.activeDropZone = null;
            dragAssignDamage.OnDragEnd();
            assignDamageState.selectedSource = o;
            assignDamageState.selectedTarget = null;
            cardSystem.RefreshInputMode(() => Refresh(cardSystem, effect, assignDamageState, onApply, onCancel, inputFilter, customEvaluator));

        };

        _resetAction = withRefresh => {
            // Managers are reset in place rather than destroyed, so the dictionaries stay valid
            // for the next Refresh.
            assignDamageState.sourceDamageAssigmentObjects.Values.ToList().ForEach(s => s.Reset());
            assignDamageState.targetDamageAssigmentObjects.Values.ToList().ForEach(t => t.Reset());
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

        // Backs the public Refresh(InputFilter). It reruns Refresh with a new filter and keeps the
        // other captured arguments.
        _updateInputFilterAction = newInputFilter => {
            cardSystem.RefreshInputMode(() => Refresh(cardSystem, effect, assignDamageState, onApply, onCancel, newInputFilter, customEvaluator));
        };

        _cancelAction = () => {
            if (onCancel != null) {
                // Reset runs without a refresh before onCancel, so no further Refresh is scheduled
                // from here.
                _resetAction(false);
                onCancel();
            } else {
                Battleboard.Instance.Logger.LogWarning("#inputs# [SelectTargetForEffectInput] onCancel action is null");
            }
        };

        _lastAssignDamageState = assignDamageState;

        return inputMode;
    }

    /// <summary>
    /// Requires a prior Refresh to have bound the delegate. Passing null drops the filter for the
    /// next pass.
    /// </summary>
    public void Refresh(InputFilter inputFilter = null) {
        _updateInputFilterAction(inputFilter);
    }

    private void Cancel() {
        Battleboard.Instance.Logger.Log("#inputs# [Cancel]");
        _cancelAction();
    }

    /// <summary>
    /// Maps a card view to a state name for the input mode, as the last step of the default
    /// evaluator.
    /// </summary>
    protected string EvaluateStateCard(AssignDamageEffectInfo effect, ViewCard viewcard, InputFilter inputFilter) {

        if (viewcard.Card == null) {
            return "NotViewable";
        }

        // A non-empty AllowedCards list hides every other card. A card matches by StringId alone
        // or by the formatted pair; for example, StringId X with Id 7 matches the entry "X (7)".
        if (inputFilter != null && inputFilter.AllowedCards != null && inputFilter.AllowedCards.Count > 0) {
            if (!inputFilter.AllowedCards.Contains(viewcard.Card.StringId) && !inputFilter.AllowedCards.Contains(string.Format("{0} ({1})", viewcard.Card.StringId, viewcard.Card.Id))) {
                return "NotViewable";
            }

            // For an allowed card, a non-empty AllowedAssigment is returned as the state and skips
            // the source check below.
            if (!string.IsNullOrEmpty(inputFilter.AllowedAssigment)){
                return inputFilter.AllowedAssigment;
            }
        }

        // evaluate source
        if (effect.Sources.Any(ds => ds.CardId == viewcard.Card.Id)) {
            return "Source";
        }

        // evaluate target
        if (viewcard.Card.OwnerId == Battleboard.Instance.oppPlayer.Player.Id && viewcard.Card.Location == CardLocation.Hand) {
            return "NotViewable";
        }

        return "NotSelectable";
    }

    /// <summary>
    /// Destroys the manager objects of the last state and nulls both dictionaries. The null
    /// dictionaries make the next Refresh run its setup again, unless Init is called first. It also
    /// hides the per-card popup.
    /// </summary>
    public void Clean() {
        if (_lastAssignDamageState.targetDamageAssigmentObjects != null) {
            _lastAssignDamageState.targetDamageAssigmentObjects.Values.ToList().ForEach(t => {
                Destroy(t.gameObject);
            });
            _lastAssignDamageState.targetDamageAssigmentObjects = null;
        }
        if (_lastAssignDamageState.sourceDamageAssigmentObjects != null) {
            _lastAssignDamageState.sourceDamageAssigmentObjects.Values.ToList().ForEach(s => {
                Destroy(s.gameObject);
            });
            _lastAssignDamageState.sourceDamageAssigmentObjects = null;
        }
        cardAssignDamagePopup.HideInstantly();
    }

    public void SourceClick(GameObject o) {
        Battleboard.Instance.Logger.Log("#inputs# [SourceClick] o = {0}", o.name);

        _sourceClickAction(o);
    }

    public virtual void TargetClick(GameObject o) {
        Battleboard.Instance.Logger.Log("#inputs# [TargetClick] o = {0}", o.name);
        _targetClickAction(o);
    }

    public virtual void ApplyDamage() {
        Battleboard.Instance.Logger.Log("#inputs# [ApplyDamage]");
        _applyAction();
    }

    public virtual void DragAndDropAssignDamage(GameObject cardObject) {
        Battleboard.Instance.Logger.Log("#inputs# [DragAndDropAssignDamage] cardObject = {0}", cardObject.name);
        _dragAndDropAction(cardObject);
    }

    protected virtual void Reset() {
        Battleboard.Instance.Logger.Log("#inputs# [Reset]");
        _resetAction(true);
    }

    public void CardAssignDamagePlus() {
        _plusAction();
    }

    public void CardAssignDamageMinus() {
        _minusAction();
    }

    public void CardAssignDamageDone() {
        _doneAction();
    }

    /// <summary>
    /// Instantiates the prefab and parents it under the card's info canvas, keeping the prefab's
    /// local transform values.
    /// </summary>
    public static SourceDamageAssignmentManager CreateSourceDamageAssignmentManager(ViewCard vc, GameObject prefab) {
        GameObject go = Instantiate(prefab);
        SourceDamageAssignmentManager manager = go.GetComponent<SourceDamageAssignmentManager>();
        manager.transform.SetParent(vc.cardInfoCanvas.transform, false);

        return manager;
    }

    /// <summary>
    /// The log line reads the name of parent's grandparent, so parent must sit at least two levels
    /// below another transform.
    /// </summary>
    public static TargetDamageAssignmentManager CreateTargetDamageAssignmentManager(Transform parent, GameObject prefab) {
        Battleboard.Instance.Logger.Log("#inputs# [AddTargetDamageAssignment] " + parent.parent.parent.gameObject.name);
        GameObject go = Instantiate(prefab);
        TargetDamageAssignmentManager manager = go.GetComponent<TargetDamageAssignmentManager>();
        manager.transform.SetParent(parent, false);

        return manager;
    }

    /// <summary>
    /// Any object without a ViewCard or ViewPlayer component throws a UnityException.
    /// </summary>
    public static TargetType GetTargetType(GameObject o) {
        if (o.GetComponent<ViewCard>() != null) {
            return TargetType.Card;
        }

        if (o.GetComponent<ViewPlayer>() != null) {
            return TargetType.Player;
        }
        throw new UnityException("[AssignDamageInput] [GetTargetType] unsupported target type. Object " + o.name);
    }

    /// <summary>
    /// Sums the damage of all sources and of all their assignments, and enables Apply only when the
    /// two are equal. For example, sources of 3 and 2 with assignments of 2 and 2 give 5 against 4,
    /// so Apply stays disabled. The validator affects only the return value, not the button.
    /// </summary>
    protected bool CheckIfAllDamageIsAssigned(AssignDamageState assignDamageState, InputFilter inputFilter) {
        int total = 0;
        int totalAssigned = 0;
        List<DamageAssignment> dmgAssigments = new List<DamageAssignment>();
        foreach (KeyValuePair<GameObject, SourceDamageAssignmentManager> dm in assignDamageState.sourceDamageAssigmentObjects) {
            total += dm.Value.DamageSource.Damage;
            foreach (DamageAssignment da in dm.Value.DamageAssignmentList) {
                totalAssigned += da.Damage;
            }
            dmgAssigments.AddRange(dm.Value.DamageAssignmentList);
        }
        Battleboard.Instance.Logger.Log("#inputs# [CheckAssignedDamage] totalInSource = " + total + " | totalAssigned = " + totalAssigned);

        assignDamagePhasePopup.AllowApplyStatus(total == totalAssigned);
        
        if (inputFilter != null && inputFilter.InputFilterValidator != null && !inputFilter.InputFilterValidator(dmgAssigments)) 
            return false;

        return total == totalAssigned;
    }

    /// <summary>
    /// Needs a selected source, since its manager is queried for every target.
    /// </summary>
    protected void ShowTargetsOfSourceVisual(AssignDamageState assignDamageState) {
        SourceDamageAssignmentManager source = assignDamageState.GetManagerOfCurrentSourceObject();

        bool showCAD = false;
        foreach (KeyValuePair<GameObject, TargetDamageAssignmentManager> tm in assignDamageState.targetDamageAssigmentObjects) {
            if (tm.Key == assignDamageState.selectedTarget) {
                showCAD = true;
            }
            // Each target key goes through GetTargetType, so a target object without ViewCard or
            // ViewPlayer throws here. Only targets the source already assigns to get their canvas
            // group switched on and their visual updated.
            if (source.GetDamageAssignmentForTarget(tm.Value.DamageTarget, GetTargetType(tm.Key)) != null) {
                tm.Value.SwitchCanvasGroup(true);
                tm.Value.UpdateVisual();
            }
        }
        // The per-card popup is shown only when the selected target is among the target managers.
        // Otherwise the phase popup replaces it.
        if (showCAD) {
            cardAssignDamagePopup.ShowInstantly();
            cardAssignDamagePopup.UpdateData(assignDamageState);
        } else {
            assignDamagePhasePopup.ShowInstantly();
            cardAssignDamagePopup.HideInstantly();
        }
    }

}
