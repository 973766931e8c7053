/*
 * Lists the turn phases as serializable enum values.
 */
using System;

namespace EpicServerCore
{
	[System.Serializable]
	public enum GamePhaseEnum
	{
		Cur_MainPhase,
		Opp_EndPhase,
		EndPhase_ResolveEffects,
		Attack_Cur_Events,
		Attack_Opp_Events,
		Block,
		Block_Cur_Events,
		Block_Opp_Events,
		/// <summary>
		/// The explicit 9 leaves 8 unused: Block_Opp_Events is 7, and the two members after this
		/// one are 10 and 11.
		/// </summary>
		Assign_Damage_Cur = 9,
		Assign_Damage_Opp,
		Deal_Damage_ResolveEffects
	}
}
