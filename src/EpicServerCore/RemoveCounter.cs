/*
 * A power cost paid by taking Count counters with id CounterId off the card. IsPayable counts the
 * matching counters the state holds for the card; Pay removes one matching counter per pass, each
 * time building a new context from the last, then records a SetCardsAction with the card's data
 * from the final state.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

namespace EpicServerCore
{
	[Serializable]
    [ObfuscationAttribute(Exclude = false, ApplyToMembers = true)]
	public class RemoveCounter : PowerCost
	{
	    [Qualenia.Xml.FromXml(PropertyName = "CounterId")]
		public string CounterId { get; set; }
	    [Qualenia.Xml.FromXml(PropertyName = "Count")]
		public int Count = 1;

		public RemoveCounter() { }

		public RemoveCounter(RemoveCounter src)
		{
			Count = src.Count;
			CounterId = src.CounterId;
		}

		public override bool IsPayable (GameCard card, GameState state)
		{
		    return state.Counters.AllCounters(card.Id).Count(c => c.Id == CounterId) >= Count;
		}

		public override GameContext Pay(GameContext gameContext, GameCard card)
		{
			// A pass that finds no match is skipped, so Pay never fails: with Count 3 and two
			// matching counters, two are removed.
			for (var i=0; i < Count; i++)
			{
				var counter = gameContext.State.Counters.AllCounters(card.Id).FirstOrDefault(c => c.Id == CounterId);
			    if (counter == null)
			    {
			        continue;
			    }

			    gameContext = gameContext.WithState(s => s.WithCounters(c => c.Remove(counter)));
			}
			return gameContext.AddAction(new SetCardsAction(card.CardData(gameContext.State)));
		}
	}
}
