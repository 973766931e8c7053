/*
 * Discards a fixed number of cards from one player's hand, where a selector picks that player
 * relative to the current state. Execute resolves the selector to a player, takes the first count
 * cards that GetCards returns for that hand, and moves them to the discard pile with the Discard
 * reason. count and player round-trip through JSON fields and through the hash, where the player
 * is stored by its enum name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Reflection;

namespace EpicServerCore
{
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	public class DiscardMove : GameMove
	{
		public DiscardMove()
    	{
    	}

    	public DiscardMove(int count, TargetSelectorPlayerEnum player = TargetSelectorPlayerEnum.Initiative)
    	{
      		this.count = count;
      		this.player = player;
    	}

	  	[JsonProperty(PropertyName = "count")]
	  	int count;

	  	[JsonProperty(PropertyName = "player")]
	  	TargetSelectorPlayerEnum player;

		public override GameContext Execute(GameContext context)
    	{
      		context = base.Execute(context);

      		// Take stops when the hand runs out: asking for 3 cards from a 2-card hand moves 2,
      		// and a count of 0 or less moves none.
      		context = context.MoveCards(context.State.GetCards(CardLocation.Hand, GameState_TargetSelectorPlayer.GetPlayer(context.State, player).PlayerId).Take(count).ToList(), CardLocation.Discard, MoveCardReason.Discard, false);

      		return context;
    	}

		public override string GetDescription(GameState state)
		{
	  		return base.GetDescription(state) + string.Format("discarded [{0}] cards from {1}'s hand", this.count, this.player);
		}

    	public override void SaveToHash(IDictionary<object, object> hash)
    	{
      		base.SaveToHash(hash);

      		hash["count"] = count;
      		// Stored as the enum member's name so that LoadFromHash can parse it back.
      		hash["player"] = player.ToString();
    	}

    	public override void LoadFromHash(IDictionary<object, object> hash)
    	{
      		base.LoadFromHash(hash);

      		this.count = Convert.ToInt32(hash["count"]);
      		// Enum.Parse throws if the stored text is not a member name or value of
      		// TargetSelectorPlayerEnum.
      		this.player = (TargetSelectorPlayerEnum)Enum.Parse(typeof(TargetSelectorPlayerEnum), hash["player"].ToString());
    	}
  	}
}
