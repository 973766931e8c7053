/*
 * Records of game events for the view, each carrying a readable Description that ToString returns.
 * MoveCardsAction builds its text from the move reason: one line per card, each with a TextMeshPro
 * link whose id is the card's StringId, or only a count for draws and unlisted reasons. The other
 * actions format their description from their constructor arguments and keep those arguments as
 * properties. SetCardsAction also acts as an equality comparer for single-card actions keyed on
 * card Id.
 */
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{

	public class MoveCardsAction : ViewAction
	{

		/// <summary>
		/// The base text "Moved cards" is replaced at once, because Description is reset to empty
		/// and rebuilt by the switch.
		/// </summary>
		public MoveCardsAction(CardData[] cards, MoveCardReason reason)
			: base("Moved cards")
		{
			Cards = cards;
			Reason = reason;
			Description = string.Empty;
			switch (reason)
			{
				case MoveCardReason.Play:
					foreach (CardData card in Cards)
					{
						// A newline goes before every card but the first. For example, two played
						// cards give two "Moved 'X' card to play area" lines.
						if (!string.IsNullOrEmpty(Description))
							Description += System.Environment.NewLine;
						Description += string.Format("Moved <link=\"card:{0}\"><u>'{1}'</u></link> card to play area", card.StringId, card.Name);
					}
					break;
				case MoveCardReason.Cast:
					foreach (CardData card in Cards)
					{
						if (!string.IsNullOrEmpty(Description))
							Description += System.Environment.NewLine;
						Description += string.Format("Moved <link=\"card:{0}\"><u>'{1}'</u></link> card to cast", card.StringId, card.Name);
					}
					break;
				case MoveCardReason.Discard:
					foreach (CardData card in Cards)
					{
						if (!string.IsNullOrEmpty(Description))
							Description += System.Environment.NewLine;
						Description += string.Format("Discarded <link=\"card:{0}\"><u>'{1}'</u></link> card", card.StringId, card.Name);
					}
					break;
				case MoveCardReason.Draw:
					// Draws report only a count, never names, so hidden cards are not listed. 3
					// cards give "Drew 3 cards"; 1 or 0 use the singular, as in "Drew 0 card".
					if (Cards.Length > 1)
						Description = string.Format("Drew {0} cards", Cards.Length);
					else
						Description = string.Format("Drew {0} card", Cards.Length);
					break;
				case MoveCardReason.Attack:
					foreach (CardData card in Cards)
					{
						if (!string.IsNullOrEmpty(Description))
							Description += System.Environment.NewLine;
						Description += string.Format("Moved <link=\"card:{0}\"><u>'{1}'</u></link> card to the combat zone", card.StringId, card.Name);
					}
					break;
				case MoveCardReason.Block:
					foreach (CardData card in Cards)
					{
						if (!string.IsNullOrEmpty(Description))
							Description += System.Environment.NewLine;
						Description += string.Format("Moved <link=\"card:{0}\"><u>'{1}'</u></link> card to block", card.StringId, card.Name);
					}
					break;
				case MoveCardReason.Banish:
					foreach (CardData card in Cards)
					{
						if (!string.IsNullOrEmpty(Description))
							Description += System.Environment.NewLine;
						Description += string.Format("Banished <link=\"card:{0}\"><u>'{1}'</u></link>", card.StringId, card.Name);
					}
					break;
				case MoveCardReason.Recall:
					foreach (CardData card in Cards)
					{
						if (!string.IsNullOrEmpty(Description))
							Description += System.Environment.NewLine;
						Description += string.Format("Recalled <link=\"card:{0}\"><u>'{1}'</u></link>", card.StringId, card.Name);
					}
					break;
				case MoveCardReason.Break:
					foreach (CardData card in Cards)
					{
						if (!string.IsNullOrEmpty(Description))
							Description += System.Environment.NewLine;
						Description += string.Format("<link=\"card:{0}\"><u>'{1}'</u></link> card has been broken", card.StringId, card.Name);
					}
					break;
				case MoveCardReason.Reveal:
					foreach (CardData card in Cards)
					{
						if (!string.IsNullOrEmpty(Description))
							Description += System.Environment.NewLine;
						Description += string.Format("Showed <link=\"card:{0}\"><u>'{1}'</u></link> card to opponent", card.StringId, card.Name);
					}
					break;
				case MoveCardReason.AddToken:
					foreach (CardData card in Cards)
					{
						if (!string.IsNullOrEmpty(Description))
							Description += System.Environment.NewLine;
						Description += string.Format("New token <link=\"card:{0}\"><u>'{1}'</u></link>", card.StringId, card.Name);
					}
					break;
				case MoveCardReason.RemoveToken:
					foreach (CardData card in Cards)
					{
						if (!string.IsNullOrEmpty(Description))
							Description += System.Environment.NewLine;
						Description += string.Format("Token <link=\"card:{0}\"><u>'{1}'</u></link> has been removed", card.StringId, card.Name);
					}
					break;
				// Reasons without their own case get the same count-only text with "Moved".
				default:
					if (Cards.Length > 1)
						Description = string.Format("Moved {0} cards", Cards.Length);
					else
						Description = string.Format("Moved {0} card", Cards.Length);
					break;
			}
		}

		public CardData[] Cards { get; set; }
		public MoveCardReason Reason { get; set; }

	}

	public class PassAction : ViewAction
	{
		/// <summary>
		/// The description names the initiative player, so state.InitiativePlayer must be set.
		/// </summary>
		public PassAction(GameState state)
			: base(string.Format("{0} passed", state.InitiativePlayer.Name))
		{ }
	}

	public class PhaseChangeAction : ViewAction
	{

		/// <summary>
		/// Both phase names are looked up through PhaseDescription with the config's XmlLoader, old
		/// phase first.
		/// </summary>
		public PhaseChangeAction(PhaseInfo phase, GamePhaseEnum lastPhase, GameState state)
			: base(string.Format("Phase changed from '{0}' to '{1}'",
			PhaseDescription.GetPhaseDescription(lastPhase.ToString(), state.Config.XmlLoader),
			PhaseDescription.GetPhaseDescription(phase.Phase.ToString(), state.Config.XmlLoader)))
		{
			this.PhaseInfo = phase;
			LastPhase = lastPhase;
		}

		public PhaseInfo PhaseInfo { get; set; }
		public GamePhaseEnum LastPhase { get; set; }

	}

	public class SetCardsAction : ViewAction, IEqualityComparer<SetCardsAction>
	{

		public SetCardsAction(CardData[] cards)
			: base(string.Format("Set data for {0} cards", cards.Length))
		{
			Cards = cards;
		}

		/// <summary>
		/// The single-card form names the card and its Id in the description.
		/// </summary>
		public SetCardsAction(CardData cardData)
			: base(string.Format("Set data for [{0} : {1}] ", cardData.Name, cardData.Id))
		{
			Cards = new CardData[] { cardData };
		}

		public CardData[] Cards { get; set; }

		/// <summary>
		/// Equal only when both actions hold exactly one card and those cards share an Id. Actions
		/// with several cards are never equal, even to themselves.
		/// </summary>
		public bool Equals(SetCardsAction x, SetCardsAction y)
		{
			return x.Cards.Count() == y.Cards.Count() && x.Cards.Count() == 1 && x.Cards[0].Id == y.Cards[0].Id;
		}

		public int GetHashCode(SetCardsAction obj)
		{
			// Single-card actions hash by card Id to match Equals. Others fall back to the
			// reference-based object hash.
			if (obj.Cards.Length == 1)
			{
				return obj.Cards[0].Id.GetHashCode();
			}
			return obj.GetHashCode();
		}
	}

	public class SetPlayerAction : ViewAction
	{

		public SetPlayerAction(PlayerData player)
			: base(string.Format("Set data for {0}", player.Name))
		{
			Player = player;
		}

		public PlayerData Player { get; set; }
	}

	public class StatusTextAction : ViewAction
	{

		/// <summary>
		/// The message is both the Description and the Message property.
		/// </summary>
		public StatusTextAction(string message)
			: base(message)
		{
			Message = message;
		}

		public string Message { get; set; }
	}

	/// <summary>
	/// Base for every action here. Description is a public field that subclasses may overwrite
	/// after construction.
	/// </summary>
	public class ViewAction
	{

		public string Description;
		public ViewAction(string desc)
		{
			Description = desc;
		}

		public override string ToString()
		{
			return Description;
		}

	}

}
