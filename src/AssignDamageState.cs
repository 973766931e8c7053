/*
 * Holds the state of one damage-assignment step: the board objects that act as damage sources and
 * targets, each wrapped in a source or target manager and keyed by its GameObject. Init must run
 * first. It matches the effect's sources and targets against scroller elements by card id and
 * against the two players by player id, then returns the target objects as drop zones. AutoAssign
 * replays the effect's assignments, while AssignDamageToTarget, Plus and Minus apply user input.
 * Each change updates the target manager and then the source manager by the same amount, so both
 * totals stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EpicServerCore;
using UnityEngine;

public class AssignDamageState
{
    // keep here current source and target object
    public GameObject selectedSource;
    public GameObject selectedTarget;

    /// <summary>
    /// Target managers keyed by the card or player GameObject they belong to; Init creates a new
    /// dictionary on each call, and TargetDamage is the only reader here that tolerates it being
    /// null.
    /// </summary>
    public Dictionary<GameObject, TargetDamageAssignmentManager> targetDamageAssigmentObjects;

    /// <summary>
    /// Source managers keyed by the card GameObject; Init replaces the whole dictionary on each
    /// call.
    /// </summary>
    public Dictionary<GameObject, SourceDamageAssignmentManager>
        sourceDamageAssigmentObjects;

    /// <summary>
    /// Grows in AutoAssign by the damage of every Normal or DeathTouch assignment.
    /// </summary>
    public int maxNormalDamage;
    /// <summary>
    /// Grows in AutoAssign by Breakthrough damage; outside event mode it caps the total damage a
    /// player target can hold in AssignDamageToTarget.
    /// </summary>
    public int maxBreakthroughDamage;
    /// <summary>
    /// When true, Init handles a single source and shows earlier assignments on targets, and
    /// AssignDamageToTarget drops the breakthrough cap for players.
    /// </summary>
    public bool isEvent = false;
    /// <summary>
    /// Number of leading entries of effect.Sources that Init skips; with 3 sources and a value of
    /// 1, Init starts at the second source.
    /// </summary>
    public int usedEventSources = 0;
    public bool isItRainOfFire = false;

    /// <summary>
    /// Earlier assignments grouped per GameObject; in event mode Init shows the first entry whose
    /// target type and id match a target, and a null value means nothing is shown.
    /// </summary>
    public Dictionary<GameObject, List<DamageAssignment>> assignedDamage;
    /// <summary>
    /// Init appends to this list in event mode but never creates it, so it must be set before such
    /// a call.
    /// </summary>
    public List<GameObject> disabledTargetObjects;

    
    /// <summary>
    /// Returns 0 when Init has not run, when o is null, or when o is not a target; otherwise
    /// returns the manager's assigned total.
    /// </summary>
    public int TargetDamage(GameObject o)
    {
        if (targetDamageAssigmentObjects == null || o == null)
            return 0;

        if (!targetDamageAssigmentObjects.ContainsKey(o))
            return 0;

        return targetDamageAssigmentObjects[o].GetDamageAssigned();
    }

    /// <summary>
    /// Set only at the end of Init, after both dictionaries are built.
    /// </summary>
    public bool IsInited { get; private set; }

    // -----------------------------------------------------------

    public void Init(AssignDamageEffectInfo effect, out List<GameObject> dropZones)
    {
        // dropZones always receives a fresh list, filled with the GameObject of every matched
        // target in the order the targets are found.
        dropZones = new List<GameObject>();

        sourceDamageAssigmentObjects = new Dictionary<GameObject, SourceDamageAssignmentManager>();

        // Starting at -1 lets the increment at the top of the loop give 0 for the first source, so
        // any index below usedEventSources is skipped.
        int i = -1;

        foreach (DamageSource ds in effect.Sources)
        {
            i++;

            if (i < usedEventSources)
                continue;

            // Every non-null scroller element whose card id equals the source's CardId gets its
            // own manager; Dictionary.Add throws if the same GameObject is matched twice, for
            // example by two sources with one card id.
            foreach (QualeniaBaseScroller scroller in Battleboard.Instance.cardSystem.scrollers)
            {
                foreach (var o in scroller.elements)
                {
                    if (o == null)
                        continue;

                    ViewCard vc = Battleboard.Instance.GetViewCardByGameObject(o);

                    if (vc != null && vc.Card != null && vc.Card.Id == ds.CardId)
                    {
                        SourceDamageAssignmentManager sdam =
                            AssignDamageInput.CreateSourceDamageAssignmentManager(vc,
                                vc.GetPrefabByName("SourceDamageAssignmentCardCanvas"));

                        sdam.Init(ds);

                        sdam.viewcard = vc;

                        sourceDamageAssigmentObjects.Add(o, sdam);
                    }
                }
            }

            // In event mode, only the first source that is not skipped is processed.
            if (isEvent)
                break;
        }

        // A lone source is selected automatically; otherwise selectedSource keeps whatever value
        // it already had.
        if (sourceDamageAssigmentObjects.Count == 1)
        {
            selectedSource = sourceDamageAssigmentObjects.Keys.First();
        }

        targetDamageAssigmentObjects = new Dictionary<GameObject, TargetDamageAssignmentManager>();

        // Card targets are matched by id across all scroller elements; a player target is checked
        // once per target after that scan, against the local player first and then the opponent.
        foreach (DamageTarget dt in effect.Targets)
        {
            foreach (QualeniaBaseScroller scroller in Battleboard.Instance.cardSystem.scrollers)
            {
                foreach (var o in scroller.elements)
                {
                    if (o == null)
                        continue;

                    if (dt.Type == TargetType.Card)
                    {
                        ViewCard vc = Battleboard.Instance.GetViewCardByGameObject(o);
                        if (vc != null && vc.Card != null && vc.Card.Id == dt.Id)
                        {
                            dropZones.Add(o);

                            TargetDamageAssignmentManager tdam =
                                AssignDamageInput.CreateTargetDamageAssignmentManager(vc.cardInfoCanvas.transform,
                                    vc.GetPrefabByName("TargetDamageAssignmentCardCanvas"));

                            tdam.Init(dt);

                            tdam.viewcard = vc;

                            targetDamageAssigmentObjects.Add(o, tdam);

                            // In event mode, a target that already has an assignment shows that
                            // damage at once and is recorded as disabled.
                            if (isEvent)
                            {
                                DamageAssignment da = GetTargetFromAssignedDamage(dt);
                                if (da != null)
                                {
                                    tdam.AddDamage(GetDamageSourceById(effect, da.SourceId),
                                        da.Damage);
                                    tdam.UpdateVisual();
                                    disabledTargetObjects.Add(o);
                                }
                            }
                        }
                    }
                }
            }

            // A player target whose id matches neither player gets no manager and no drop zone.
            if (dt.Type == TargetType.Player)
            {                
                if (Battleboard.Instance.myPlayer.Player.Id == dt.Id)
                {
                    dropZones.Add(Battleboard.Instance.myPlayer.gameObject);

                    TargetDamageAssignmentManager tdam =
                        AssignDamageInput.CreateTargetDamageAssignmentManager(Battleboard.Instance.myPlayer.playerInfoCanvas.transform,
                            Battleboard.Instance.myPlayer.GetPrefabByName("TargetDamageAssignmentCardCanvas"));

                    tdam.Init(dt);

                    tdam.viewplayer = Battleboard.Instance.myPlayer;

                    targetDamageAssigmentObjects.Add(Battleboard.Instance.myPlayer.gameObject, tdam);

                    if (isEvent)
                    {
                        DamageAssignment da = GetTargetFromAssignedDamage(dt);
                        if (da != null)
                        {
                            tdam.AddDamage(GetDamageSourceById(effect, da.SourceId),
                                da.Damage);
                            tdam.UpdateVisual();
                            disabledTargetObjects.Add(Battleboard.Instance.myPlayer.gameObject);
                        }
                    }
                }
                else if (Battleboard.Instance.oppPlayer.Player.Id == dt.Id)
                {
                    dropZones.Add(Battleboard.Instance.oppPlayer.gameObject);

                    TargetDamageAssignmentManager tdam =
                        AssignDamageInput.CreateTargetDamageAssignmentManager(Battleboard.Instance.oppPlayer.playerInfoCanvas.transform,
                            Battleboard.Instance.oppPlayer.GetPrefabByName("TargetDamageAssignmentCardCanvas"));

                    tdam.Init(dt);

                    tdam.viewplayer = Battleboard.Instance.oppPlayer;

                    targetDamageAssigmentObjects.Add(Battleboard.Instance.oppPlayer.gameObject, tdam);                    

                    if (isEvent)
                    {
                        DamageAssignment da = GetTargetFromAssignedDamage(dt);
                        if (da != null)
                        {
                            tdam.AddDamage(GetDamageSourceById(effect, da.SourceId),
                                da.Damage);
                            tdam.UpdateVisual();
                            disabledTargetObjects.Add(Battleboard.Instance.oppPlayer.gameObject);
                        }
                    }
                }
            }
        }

        IsInited = true;
    }

    /// <summary>
    /// Returns null when nothing is selected, or with a warning when the selection is not a known
    /// source.
    /// </summary>
    public SourceDamageAssignmentManager GetManagerOfCurrentSourceObject()
    {
        if (selectedSource == null)
            return null;

        if (!sourceDamageAssigmentObjects.ContainsKey(selectedSource))
        {
            Battleboard.Instance.Logger.LogWarning(
                "#inputs# [GetManagerOfCurrentSourceObject] gameobject " +
                selectedSource.name +
                " is not in allowed Sources");

            return null;
        }

        return sourceDamageAssigmentObjects[selectedSource];
    }

    /// <summary>
    /// Free damage the source can still give; returns 0 with a warning when o is not a source.
    /// </summary>
    public int GetSourceFreeDamageLeft(GameObject o)
    {
        if (!sourceDamageAssigmentObjects.ContainsKey(o))
        {
            Battleboard.Instance.Logger.LogWarning("#inputs# [DragAndDropAssignDamage] card " + o.name +
                                                   " is not in allowed Sources");

            return 0;
        }

        return sourceDamageAssigmentObjects[o].GetFreeDamageLeft();
    }

    // Logic of assigning damage
    // pure int value

    public void AssignDamageToTarget(GameObject toTarget, GameObject fromCard, bool maxFromSource = false)
    {
        // By default the amount fills the target: MaxDamage 5 with 2 already assigned gives 3;
        // with maxFromSource the amount is all of the source's free damage instead.
        int assignedDamage = TargetDamage(toTarget);
        int damageToAssign = GetDamageTargetFromTargetObject(toTarget).MaxDamage -
                             assignedDamage;

        if (maxFromSource)
        {
            damageToAssign = GetSourceFreeDamageLeft(fromCard);
        }

        // #limits
        if (!isEvent && AssignDamageInput.GetTargetType(toTarget) == TargetType.Player)
        {
            // For a player target outside event mode, the amount is cut to the breakthrough
            // allowance left: maxBreakthroughDamage 4 with 3 already on the player leaves 1.
            int extraLimit = maxBreakthroughDamage - assignedDamage;
            if (extraLimit < damageToAssign)
            {
                damageToAssign = extraLimit;
            }
        }

        if (damageToAssign <= 0)
        {
            Battleboard.Instance.Logger.Log("#inputs# [AssignDamageToObject] stop - max damage already assigned");
            return;
        }

        // #source damage left check
        int trueDamage = damageToAssign;
        // The amount is also capped by the source's free damage, so wanting 3 with 2 left assigns
        // 2.
        int sourceDamageLeft = GetSourceFreeDamageLeft(fromCard);
        if (sourceDamageLeft < trueDamage)
        {
            trueDamage = sourceDamageLeft;
        }

        if (trueDamage <= 0)
        {
            Battleboard.Instance.Logger.Log("#inputs# [AssignDamageToObject] stop - no damage left to assign");
            return;
        }

        // Target and source receive the same trueDamage, so their totals agree.
        AddDamageToTarget(toTarget, GetDamageSourceFromSourceObject(fromCard), trueDamage);
        UpdateDamageOnSource(fromCard, toTarget, trueDamage);
    }

    // plus
    public void Plus()
    {
        // Moves one point from the selected source to the selected target, without the limit
        // checks AssignDamageToTarget makes.
        AddDamageToTarget(selectedTarget, GetDamageSourceFromSourceObject(selectedSource), 1);
        UpdateDamageOnSource(selectedSource, selectedTarget, 1);
    }

    // minus
    public void Minus()
    {
        // Same path as Plus with -1, taking one point off both the target total and the source
        // total.
        AddDamageToTarget(selectedTarget, GetDamageSourceFromSourceObject(selectedSource), -1);
        UpdateDamageOnSource(selectedSource, selectedTarget, -1);
    }


    #region check autoassign at start

    /// <summary>
    /// For each assignment, raises the normal or breakthrough maximum by its damage according to
    /// its type, then applies it; other damage types are applied without raising either maximum,
    /// and Init must run first so the lookups can succeed.
    /// </summary>
    public void AutoAssign(AssignDamageEffectInfo effect)
    {
        foreach (DamageAssignment da in effect.Assignments)
        {
            if (da.DamageType == DamageType.Normal || da.DamageType == DamageType.DeathTouch)
                maxNormalDamage += da.Damage;
            if (da.DamageType == DamageType.Breakthrough)
                maxBreakthroughDamage += da.Damage;

            ApplyDamageAssigment(da);
        }
    }

    /// <summary>
    /// Resolves both objects from the assignment's ids, so either lookup throws when its object is
    /// missing, then updates target and source as user input does.
    /// </summary>
    private void ApplyDamageAssigment(DamageAssignment da)
    {
        // apply damage assigment
        GameObject to = GetTargetByDamageAssignment(da);
        GameObject from = GetSourceByDamageAssignment(da);

        AddDamageToTarget(to, GetDamageSourceFromSourceObject(from), da.Damage);
        UpdateDamageOnSource(from, to, da.Damage);
    }

    /// <summary>
    /// Linear search by target type and id over the target managers; throws UnityException instead
    /// of returning null when nothing matches.
    /// </summary>
    public GameObject GetTargetByDamageAssignment(DamageAssignment da)
    {
        foreach (var entry in targetDamageAssigmentObjects)
        {
            if (da.TargetType == TargetType.Card &&
                entry.Value.viewcard != null &&
                entry.Value.viewcard.Card.Id == da.TargetId)
            {
                return entry.Key;
            }

            if (da.TargetType == TargetType.Player &&
                entry.Value.viewplayer != null &&
                entry.Value.viewplayer.Player.Id == da.TargetId)
            {
                return entry.Key;
            }
        }

        throw new UnityException("[AssignDamageInput] [GetTargetByDamageAssignment] cannot find target by " +
                                 da.ToString());
    }

    /// <summary>
    /// Matches on the source card's id only; throws UnityException when nothing matches.
    /// </summary>
    private GameObject GetSourceByDamageAssignment(DamageAssignment da)
    {
        foreach (var entry in sourceDamageAssigmentObjects)
        {
            if (entry.Value.viewcard != null &&
                entry.Value.viewcard.Card.Id == da.SourceId)
            {
                return entry.Key;
            }
        }

        throw new UnityException("[AssignDamageInput] [GetSourceByDamageAssignment] cannot find source by " +
                                 da.ToString());
    }

    // ------------------ on type source
    private void AddDamageToTarget(GameObject targetObject, DamageSource damageSource, int damage)
    {
        // An unknown target only logs a warning; otherwise the manager's visual is refreshed after
        // every change.
        if (!targetDamageAssigmentObjects.ContainsKey(targetObject))
        {
            Battleboard.Instance.Logger.LogWarning("#inputs# [AddDamageToTarget] gameobject " +
                                                   targetObject.name +
                                                   " is not in allowed Targets");
            return;
        }

        targetDamageAssigmentObjects[targetObject].AddDamage(damageSource, damage);
        targetDamageAssigmentObjects[targetObject].UpdateVisual();
    }

    private void UpdateDamageOnSource(GameObject o, GameObject toObject, int damage)
    {
        // The source records the damage against the target's DamageTarget and target type, so it
        // can track where its damage went.
        if (!sourceDamageAssigmentObjects.ContainsKey(o))
        {
            Battleboard.Instance.Logger.LogWarning("#inputs# [UpdateDamageOnSource] card " + o.name +
                                                   " is not in allowed Sources");
            return;
        }

        sourceDamageAssigmentObjects[o].AddDamage(
            GetDamageTargetFromTargetObject(toObject), AssignDamageInput.GetTargetType(toObject), damage);

        sourceDamageAssigmentObjects[o].UpdateVisual();
    }

    private DamageSource GetDamageSourceFromSourceObject(GameObject cardObject)
    {
        // For an unknown object this returns null with a warning, and callers pass that null
        // straight on to the target manager.
        if (!sourceDamageAssigmentObjects.ContainsKey(cardObject))
        {
            Battleboard.Instance.Logger.LogWarning("#inputs# [GetDamageSourceFromSourceObject] card " + cardObject.name +
                                                   " is not in allowed Sources");
            return null;
        }

        return sourceDamageAssigmentObjects[cardObject].DamageSource;
    }

    // ------------------ on type target
    private DamageTarget GetDamageTargetFromTargetObject(GameObject o)
    {
        // Returns null with a warning for an unknown object; AssignDamageToTarget reads MaxDamage
        // from the result without a null check.
        if (!targetDamageAssigmentObjects.ContainsKey(o))
        {
            Battleboard.Instance.Logger.LogWarning("#inputs# [GetDamageTargetFromTargetObject] gameobject " + o.name +
                                                   " is not in allowed Targets");
            return null;
        }

        return targetDamageAssigmentObjects[o].DamageTarget;
    }

    /// <summary>
    /// Returns the first assignment across all groups whose target type and id match dt, or null
    /// when assignedDamage is null or nothing matches.
    /// </summary>
    private DamageAssignment GetTargetFromAssignedDamage(DamageTarget dt)
    {
        if (assignedDamage == null)
            return null;

        foreach (var entry in assignedDamage)
        {
            foreach (var assignment in entry.Value)
            {
                if (dt.Type == assignment.TargetType && dt.Id == assignment.TargetId)
                {
                    return assignment;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first source whose CardId equals sourceId, or null when none does.
    /// </summary>
    private DamageSource GetDamageSourceById(AssignDamageEffectInfo effect, int sourceId)
    {
        foreach (DamageSource ds in effect.Sources)
        {
            if (ds.CardId == sourceId)
            {
                return ds;
            }
        }

        return null;
    }

    #endregion
}
