/*
 * Plays one card by id with a list of effect inputs, passing a copy of the inputs to the context's
 * PlayCard after the base step. Inputs default to an empty list. When loading from a hash, the
 * inputs are rebuilt as their concrete EffectInput subclasses only after their $type names pass
 * CheckTypeNames.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Reflection;
using System.Linq;

namespace EpicServerCore
{
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	public class PlayCardMove : GameMove
	{
	  	public PlayCardMove()
	  	{
	  	}

	  	public PlayCardMove(int cardId, List<EffectInput> inputs = null)
	  	{
	    	// A null argument becomes an empty list, so Execute and SaveToHash can always
	    	// enumerate Inputs.
	    	if (inputs == null)
	    	{
	      		inputs = new List<EffectInput>();
	    	}

	    	CardId = cardId;
	    	Inputs = inputs;
	  	}

	  	[JsonProperty(PropertyName = "cardId")]
      	public int CardId { get; private set; }

      	[JsonProperty(PropertyName = "inputs")]
    	public IEnumerable<EffectInput> Inputs { get; private set; }

	  	public override GameContext Execute(GameContext context)
	  	{
			context = base.Execute(context);
			// PlayCard receives a new list rather than the move's own sequence.
			return context.PlayCard(CardId, new List<EffectInput>(this.Inputs), false);
	  	}

	  	public override string GetDescription(GameState state)
	  	{
      		// First throws if no card has this id.
      		return base.GetDescription(state) + "played '" + state.AllCards.First(c => c.Id == CardId).Name + "'";
	  	}

  		public override void SaveToHash(IDictionary<object, object> hash)
  		{
    		base.SaveToHash(hash);

    		hash["cardId"] = CardId;
    		hash["inputs"] = Inputs.ToArray();
  		}

  		public override void LoadFromHash(IDictionary<object, object> hash)
  		{
    		base.LoadFromHash(hash);

    		CardId = System.Convert.ToInt32(hash["cardId"]);

    		// Without the key, Inputs keeps its current value.
    		if (hash.ContainsKey("inputs"))
    		{
		  		var inputs = hash["inputs"] as Newtonsoft.Json.Linq.JToken;
		  		// The game's settings rebuild each input's concrete type, once its type names pass
		  		// the same check as Deserialize.
		  		CheckTypeNames(inputs);
		  		Inputs = new List<EffectInput>(inputs.ToObject<EffectInput[]>(JsonSerializer.Create(settings)));
    		}
  		}
	}
}
