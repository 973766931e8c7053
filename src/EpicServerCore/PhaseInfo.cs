/*
 * Captures a game context's phase for reporting: the constructor reads the action cards, current
 * player, phase name and trigger state, and Equals compares two snapshots. Phase is written to
 * JSON as its enum name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EpicServerCore
{
	public class PhaseInfo
	{
		public PhaseInfo(GameContext gameContext, bool fast = true)
		{
			ActionCards = gameContext.GetActionCards(false, fast);

			// While triggers resolve, the resolving player is reported as the initiative player;
			// ResolvingTriggersPlayerId is -1 when none are resolving.
			InitiativePlayerId = gameContext.State.ResolvingTriggers ? gameContext.State.ResolvingPlayerId : gameContext.State.InitiativePlayer.PlayerId;
			CurrentPlayerId = gameContext.State.CurrentPlayer.PlayerId;
			Phase = gameContext.State.Phase.Name;
			ResolvingTriggers = gameContext.State.ResolvingTriggers;
			ResolvingTriggersPlayerId = ResolvingTriggers ? gameContext.State.ResolvingPlayerId : -1;
		}

		[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
		public GamePhaseEnum Phase { get; set; }
		public IList<ActionCard> ActionCards { get; set; }
		public int InitiativePlayerId { get; set; }
		public int CurrentPlayerId { get; set; }
		public bool ResolvingTriggers { get; set; }
		public int ResolvingTriggersPlayerId { get; set; }

		/// <summary>
		/// Only the initiative player, current player and phase are compared, joined into one
		/// string each; action cards and trigger state are ignored.
		/// </summary>
		public bool Equals(PhaseInfo pInfo)
		{
			System.Text.StringBuilder ourPhase = new System.Text.StringBuilder();
			ourPhase.Append(InitiativePlayerId.ToString())
				.Append(CurrentPlayerId.ToString())
				.Append(Phase.ToString());

			System.Text.StringBuilder thatPhase = new System.Text.StringBuilder();
			thatPhase.Append(pInfo.InitiativePlayerId.ToString())
				.Append(pInfo.CurrentPlayerId.ToString())
				.Append(pInfo.Phase.ToString());

			if (ourPhase.ToString() != thatPhase.ToString())
				return false;

			return true;
		}

		public override string ToString()
		{
			return base.ToString() + Phase.ToString() + InitiativePlayerId.ToString() + CurrentPlayerId.ToString() + ResolvingTriggers.ToString();
		}
	}
}
