/*
 * Declares a set of attacking card ids, optionally flagged as separate, and replays the
 * declaration by passing both values to the context after the shared base step. The move
 * round-trips through JSON by way of its attributed members. It also round-trips through a
 * string-keyed hash, where "separate" is optional when loading.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Reflection;

namespace EpicServerCore
{
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	public class DeclareAttackersMove : GameMove
  	{
    	/// <summary>
    	/// Passed unchanged to DeclareAttackers. It stays false when the move is built with the
    	/// parameterless constructor, or loaded from a hash that lacks the key.
    	/// </summary>
    	[JsonProperty(PropertyName = "separate")]
    	private bool separate;

		public DeclareAttackersMove()
    	{
    	}

		public DeclareAttackersMove(int attacker, bool separate = false)
    	{
			Attackers = new List<int>() { attacker };	
		    this.separate = separate;
    	}

		public DeclareAttackersMove(List<int> attackers, bool separate = false)
    	{
      		// ToList copies the caller's list, so later changes to that list do not alter the
      		// move.
      		Attackers = attackers.ToList();	
      		this.separate = separate;
    	}

		public DeclareAttackersMove(List<int> attackers, float stateValue)
    	{
      		Attackers = attackers.ToList();	
			separate = false;
			this.StateValue = stateValue;
    	}

		[JsonProperty(PropertyName = "attackers")]
		public IEnumerable<int> Attackers { get; private set; }

		public override GameContext Execute(GameContext context)
		{
	  		// The base step records both players' turn numbers before the declaration changes the
	  		// state.
	  		context = base.Execute(context);
			return context.DeclareAttackers(Attackers, this.separate);
		}

		public override string GetDescription(GameState state)
		{
	  		// Names come only from cards in AllCards whose ids appear in Attackers, in AllCards
	  		// order, so an id with no matching card is left out; e.g. ids 3 and 7 on cards named A
	  		// and B give "declared attackers: 'A', 'B'".
	  		return base.GetDescription(state) + "declared attackers: " + string.Join(", ", state.AllCards.Where(c => Attackers.Contains(c.Id)).Select(c => string.Format("'{0}'", c.Name)).ToArray());
		}

		public override void SaveToHash(IDictionary<object, object> hash)
		{
	  		base.SaveToHash(hash);
	  		hash["attackers"] = Attackers.ToArray();	  
	  		hash["separate"] = separate;
		}

		public override void LoadFromHash(IDictionary<object, object> hash)
		{
	  		base.LoadFromHash(hash);
	  		// The stored value must be a JToken such as a parsed JSON array; the as-cast gives
	  		// null for any other type.
	  		Attackers = new List<int>((hash["attackers"] as Newtonsoft.Json.Linq.JToken).ToObject<int[]>());
	  		// A hash without this key leaves separate at its current value.
	  		if (hash.Keys.Contains("separate"))
	  		{
				separate = bool.Parse(hash["separate"].ToString());
	  		}
		}
  	}
}
