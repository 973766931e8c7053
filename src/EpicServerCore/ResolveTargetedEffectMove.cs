/*
 * Resolves a targeted effect with a list of chosen targets. After the ResolveEffectMove step,
 * which leaves targeted contexts unresolved, it passes the effect context id and a copy of the
 * targets to ResolveTargetedEffect. The targets round-trip under "targets" in JSON and in the
 * hash.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Reflection;

namespace EpicServerCore
{
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	public class ResolveTargetedEffectMove : ResolveEffectMove
	{
		public ResolveTargetedEffectMove()
    	{
    	}

    	public ResolveTargetedEffectMove(int effectContextId, System.Collections.Generic.IEnumerable<EffectTarget> targets)
      		: base(effectContextId)
    	{
      		// Copied into a list so that later changes to the caller's sequence do not change the
      		// move.
      		this.Targets = targets.ToList();
    	}

    	[JsonProperty(PropertyName = "targets")]
    	public IEnumerable<EffectTarget> Targets { get; private set; }

    	public override GameContext Execute(GameContext context)
    	{
      		context = base.Execute(context);

      		return context.ResolveTargetedEffect(this.EffectContextId, this.Targets.ToList());
    	}

    	public override void SaveToHash(IDictionary<object, object> hash)
    	{
      		base.SaveToHash(hash);

	  		hash["targets"] = Targets.ToArray();
    	}

    	public override void LoadFromHash(IDictionary<object, object> hash)
    	{
      		base.LoadFromHash(hash);

	  		// Rebuilds EffectTarget values from the stored JSON array without the type-name
	  		// settings that the inputs use.
	  		Targets = new List<EffectTarget>((hash["targets"] as Newtonsoft.Json.Linq.JToken).ToObject<EffectTarget[]>());
    	}
  	}
}
