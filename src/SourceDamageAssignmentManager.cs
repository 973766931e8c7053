/*
 * Tracks how one damage source's damage is split across targets and shows what remains. Init sets
 * the source and an empty assignment list; AddDamage and RemoveTargetByDamageAssignment change
 * that list; GetFreeDamageLeft subtracts the assigned total from the source's damage. Init must
 * run before any other member, since the list and source start null. Only Init and Reset call
 * UpdateVisual, so callers refresh the shown value after other changes.
 */
using System.Collections.Generic;
using EpicServerCore;
using com.belvaro;
using UnityEngine;


public class SourceDamageAssignmentManager : MonoBehaviour
{
    public TextMeshValueManagerUI currentOffenceValue;
    public GameObject breakthroughDamageIcon;
    public GameObject deathTouchIcon;

    [HideInInspector]
    public ViewCard viewcard;

    private DamageSource _damageSource;
    private List<DamageAssignment> _damageAssignmentList;
    #region Public API ------------------------------------------------------------------
    public DamageSource DamageSource { get { return _damageSource; } }
    public List<DamageAssignment> DamageAssignmentList { get { return _damageAssignmentList; } }

    public void Init(DamageSource damageSource)
    {
        _damageAssignmentList = new List<DamageAssignment>();
        _damageSource = damageSource;
        UpdateVisual();
    }

    public void UpdateVisual()
    {
        // Shows the unassigned damage: damage 5 with assignments of 2 and 1 shows 2. Icons are
        // only switched on here, never off.
        currentOffenceValue.Show(GetFreeDamageLeft().ToString());
        if (_damageSource.DamageType == DamageType.Breakthrough)
        {
            breakthroughDamageIcon.SetActive(true);
        }
        if (_damageSource.DamageType == DamageType.DeathTouch)
        {
            deathTouchIcon.SetActive(true);
        }
    }

    public void Reset()
    {
        // Clears the assignments but keeps the source, so the full damage becomes free again.
        _damageAssignmentList = new List<DamageAssignment>();
        UpdateVisual();
    }


    public void RemoveTargetByDamageAssignment(DamageAssignment damageAssignment)
    {
        for (int i = 0; i < _damageAssignmentList.Count; i++)
        {
            QualeniaLogger.Log(i + " > " + _damageAssignmentList[i].ToString() + " ?? " + damageAssignment.ToString());
            // A match needs the same source, target id and target type. Only the first match is
            // removed, and no match leaves the list unchanged.
            if (_damageAssignmentList[i].SourceId == damageAssignment.SourceId && _damageAssignmentList[i].TargetId == damageAssignment.TargetId && _damageAssignmentList[i].TargetType == damageAssignment.TargetType)
            {
                _damageAssignmentList.RemoveAt(i);
                return;
            }
        }
    }

    public int GetFreeDamageLeft()
    {
        return _damageSource.Damage - GetDamageAssigned();
    }

    public int GetDamageAssigned()
    {
        var result = 0;
        foreach (var assignment in _damageAssignmentList)
        {
            result += assignment.Damage;
        }
        return result;
    }

    public void AddDamage(DamageTarget damageTarget, TargetType targetType, int damage)
    {
        // Damage for the same target id and type accumulates on one entry, so adding 2 and then 1
        // to one card gives a single entry of 3. A new entry copies the source's card id and
        // damage type.
        var assignment = GetDamageAssignmentForTarget(damageTarget, targetType);
        if (assignment == null)
        {
            assignment = new DamageAssignment();
            assignment.SourceId = _damageSource.CardId;
            assignment.TargetId = damageTarget.Id;
            assignment.TargetType = targetType;
            assignment.DamageType = _damageSource.DamageType;
            _damageAssignmentList.Add(assignment);
        }
        assignment.Damage += damage;
    }

    public DamageAssignment GetDamageAssignmentForTarget(DamageTarget damageTarget, TargetType targetType)
    {
        foreach (var assignment in _damageAssignmentList)
        {
            // Matches on target id and type only, not on source.
            if (assignment.TargetId == damageTarget.Id && assignment.TargetType == targetType)
            {
                return assignment;
            }
        }
        return null;
    }

    #endregion ------------------------------------------------------------------
}
