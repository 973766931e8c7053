/*
 * Resolves a damage-assignment effect. After the ResolveEffectMove step, which leaves
 * assign-damage contexts unresolved, it passes the effect context id and the list of damage
 * assignments to ResolveAssignDamageEffect. The assignments round-trip under the "Assignments"
 * key.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Reflection;

namespace EpicServerCore
{
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	public class ResolveAssignDamageEffectMove : ResolveEffectMove
	{
	  	public ResolveAssignDamageEffectMove()
	  	{
		}

	  	public ResolveAssignDamageEffectMove(int effectContextId, List<DamageAssignment> assignments)
	      	: base(effectContextId)
	  	{
	    	this.assignments = assignments;
	  	}

	  	public override GameContext Execute(GameContext context)
	  	{
	    	// For an assign-damage effect context, the base step returns without resolving,
	    	// leaving the resolution to the next line.
	    	context = base.Execute(context);
	    	return context.ResolveAssignDamageEffect(this.EffectContextId, this.assignments);
	  	}

  		public override void SaveToHash(IDictionary<object, object> hash)
  		{
    		base.SaveToHash(hash);

    		hash["Assignments"] = this.assignments.ToArray();
  		}

  		public override void LoadFromHash(IDictionary<object, object> hash)
  		{
    		base.LoadFromHash(hash);
    		// The key is required; a new list is built from the stored JSON array.
    		this.assignments = new List<DamageAssignment>((hash["Assignments"] as Newtonsoft.Json.Linq.JToken).ToObject<DamageAssignment[]>());
  		}

	  	[JsonProperty(PropertyName = "Assignments")]
	  	private List<DamageAssignment> assignments;
	}
}
