/*
 * Decides whether this configured scroller transition fits a card move. The target must be among
 * toScroller, the move reason must match, and the player must match unless the transition is set
 * to Any.
 */
using UnityEngine;
using EpicServerCore;
using qualenia.cardsystem;

public class BattleboardTransition: QualeniaScrollerTransition
{
	public MoveCardReason reason;
	public TransitionPlayer player;
	/// <summary>
	/// Zero means there is no limit. With 3, a move of four cards is rejected.
	/// </summary>
	public int maxCardCount=0;
	
	public bool IsApplicable( QualeniaBaseScroller to, MoveCardReason movereason,
                                TransitionPlayer pstr, int cardsCount )
	{
		if (Contains(this.toScroller, to) &&
            movereason == this.reason &&
            (this.player == TransitionPlayer.Any || this.player == pstr) &&
            (maxCardCount==0 || cardsCount <= maxCardCount) )
			return true;

		return false;
	}
}
