/*
 * Holds the damage assigned to one target, a card or a player, as one DamageAssignment per source
 * card id. It totals these and shows the total in a canvas group that is hidden at zero. Init must
 * run before AddDamage, because it creates the list.
 */
using UnityEngine;
using System.Collections.Generic;
using EpicServerCore;

public class TargetDamageAssignmentManager : MonoBehaviour {

	public CanvasGroup canvasGroup;

	public TextMeshValueManagerUI currentDamageValue;


	public ButtonWithTextMesh buttonPlus;


	public ButtonWithTextMesh buttonMinus;

	[HideInInspector]
	public ViewCard viewcard;

	[HideInInspector]
	public ViewPlayer viewplayer;

    private DamageTarget _damageTarget;
	private List<DamageAssignment> _damageAssignmentList;


    public DamageTarget DamageTarget
    {
        get
        {
            return _damageTarget;
        }
    }

    public List<DamageAssignment> DamageAssignmentList
    {
        get
        {
            return _damageAssignmentList;
        }
    }

    /// <summary>
    /// Starts with an empty list, so the overlay is hidden right away.
    /// </summary>
    public void Init(DamageTarget damageTarget)
    {
        _damageAssignmentList = new List<DamageAssignment>();
        _damageTarget = damageTarget;

        UpdateVisual();
    }


    public void UpdateVisual()
    {
        int damageAssigned = GetDamageAssigned();

        if (damageAssigned == 0)
        {
            SwitchCanvasGroup(false);
            return;
        }

        SwitchCanvasGroup(true);
        currentDamageValue.Show(damageAssigned.ToString());

    }

	public void Reset(){
		_damageAssignmentList = new List<DamageAssignment>();
        UpdateVisual();
	}

	/// <summary>
	/// Hidden state also turns off interaction, so the zero-damage overlay takes no clicks.
	/// </summary>
	public void SwitchCanvasGroup(bool visible){

		if (visible) {
			canvasGroup.alpha = 1;
			canvasGroup.interactable = true;
		} else {
			canvasGroup.alpha = 0;
			canvasGroup.interactable = false;
		}
	}

	public int GetDamageAssigned()
	{
		int damageAssigned = 0;
		foreach (var damageAssignment in _damageAssignmentList)
		{
			damageAssigned += damageAssignment.Damage;
		}

		return damageAssigned;
	}

	public int GetMaxDamage()
	{
		return _damageTarget.MaxDamage;
	}

	/// <summary>
	/// Damage from a source already in the list is added to its existing entry. For example, adding
	/// 2 then 1 from the same card gives one entry with Damage 3. This does not refresh the
	/// display, so UpdateVisual must be called afterwards.
	/// </summary>
	public void AddDamage(DamageSource damageSource, int damage)
	{
        DamageAssignment damageAssignment = GetDamageAssignmentForSource(damageSource);
		if (damageAssignment == null)
		{
            damageAssignment = new DamageAssignment();
			damageAssignment.SourceId = damageSource.CardId;
			damageAssignment.DamageType = damageSource.DamageType;
			// If both viewcard and viewplayer are set, the player target written second wins.
			if (viewcard != null) {
				damageAssignment.TargetId = viewcard.Card.Id;
				damageAssignment.TargetType = TargetType.Card;
			}
			if (viewplayer != null) {
				damageAssignment.TargetId = viewplayer.Player.Id;
				damageAssignment.TargetType = TargetType.Player;
			}
			_damageAssignmentList.Add(damageAssignment);
		}

		damageAssignment.Damage += damage;
	}

	private DamageAssignment GetDamageAssignmentForSource(DamageSource damageSource)
	{
		foreach (var damageAssignment in _damageAssignmentList)
		{
			if (damageAssignment.SourceId == damageSource.CardId)
			{
				return damageAssignment;
			}
		}

		return null;
	}

}
