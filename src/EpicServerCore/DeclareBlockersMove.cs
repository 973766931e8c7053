/*
 * Carries the ids of blocking cards; replaying the move runs the base step and then passes a fresh
 * list of those ids to the context's DeclareBlockers. The ids are saved and loaded under
 * "blockers", and the description lists them by card name.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Reflection;

namespace EpicServerCore
{
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	public class DeclareBlockersMove : GameMove
	{
		public DeclareBlockersMove()
    	{
    	}

    	/// <summary>
    	/// stateValue defaults to 0, and blockers is copied into a new list so the caller's
    	/// sequence can change without affecting the move.
    	/// </summary>
    	public DeclareBlockersMove(IEnumerable<int> blockers, float stateValue = 0)
    	{
			this.StateValue = stateValue;
      		this.Blockers = blockers.ToList();
    	}

		[JsonProperty(PropertyName = "blockers")]
		public IEnumerable<int> Blockers { get; private set; }

		public override GameContext Execute(GameContext context)
    	{
      	  context = base.Execute(context);

      	  // A new list is built from Blockers on every run, so DeclareBlockers never holds the
      	  // move's own list.
      	  return context.DeclareBlockers(Blockers.ToList());
    	}

    	public override string GetDescription(GameState state)
    	{
      	  return base.GetDescription(state) + "declared blockers: " + string.Join(", ", state.AllCards.Where(c => Blockers.Contains(c.Id)).Select(c => string.Format("'{0}'", c.Name)).ToArray());
    	}

    	public override void SaveToHash(IDictionary<object, object> hash)
    	{
      		base.SaveToHash(hash);

      		hash["blockers"] = Blockers.ToArray();
    	}

    	public override void LoadFromHash(IDictionary<object, object> hash)
    	{
      		base.LoadFromHash(hash);

	  		// The "blockers" key is required, and its value must be a JToken array of ints.
	  		Blockers = new List<int>((hash["blockers"] as Newtonsoft.Json.Linq.JToken).ToObject<int[]>());
    	}
  	}
}
