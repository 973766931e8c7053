/*
 * Picks option choiceIdx of a choice effect. After the ResolveEffectMove step, which skips choice
 * contexts, it passes the effect context id and the index to ResolveChoiceEffect. The index
 * round-trips under "choiceIdx".
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Reflection;

namespace EpicServerCore
{
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	public class ResolveChoiceEffectMove : ResolveEffectMove
	{
		public ResolveChoiceEffectMove()
    	{
    	}

    	public ResolveChoiceEffectMove(int effectContextId, int choiceIdx)
      		: base(effectContextId)
    	{
      		this.choiceIdx = choiceIdx;
    	}

		public override GameContext Execute(GameContext context)
		{
	  		context = base.Execute(context);
	  		return context.ResolveChoiceEffect(this.EffectContextId, this.choiceIdx, false);
		}

  		public override void SaveToHash(IDictionary<object, object> hash)
  		{
    		base.SaveToHash(hash);

    		hash["choiceIdx"] = this.choiceIdx;
  		}

  		public override void LoadFromHash(IDictionary<object, object> hash)
  		{
    		base.LoadFromHash(hash);

    		this.choiceIdx = System.Convert.ToInt32(hash["choiceIdx"]);
  		}

    	/// <summary>
    	/// Kept exactly as given; no range check is made on the index here.
    	/// </summary>
    	[JsonProperty(PropertyName = "choiceIdx")]
    	private int choiceIdx;
	}
}
