/*
 * Plays a power by id with one optional effect input, which Execute passes to the context's
 * PlayPower after the base step. SaveToHash stores the input as a JSON string with type names.
 * LoadFromHash parses that string, checks its type names, and rebuilds the input with the same
 * settings. The private CheckTypeNames here applies the same rule as the one in GameMove, and
 * calls inside this class bind to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace EpicServerCore
{
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	public class PlayPowerMove : GameMove
	{
		public PlayPowerMove()
    	{
    	}

		public PlayPowerMove(int powerId, EffectInput effectInput = null)
    	{
      		PowerId = powerId;
			// May be null, in which case PlayPower receives null.
			Input = effectInput;
    	}

    	[JsonProperty(PropertyName = "powerId")]
		public int PowerId { get; private set; }

    	[JsonProperty(PropertyName = "effectInput")]
    	public EffectInput Input { get; private set; }

    	public override GameContext Execute(GameContext context)
    	{
      		context = base.Execute(context);

      		return context.PlayPower(PowerId, Input, false);
    	}

    	public override string GetDescription(GameState state)
    	{
      		// First throws if no power has this id; the text comes from that power effect's
      		// description.
      		return base.GetDescription(state) + "play power:" + state.AllPowers.First(c => c.Id == PowerId).Effect.Description;
    	}

    	public override void SaveToHash(IDictionary<object, object> hash)
    	{
      		base.SaveToHash(hash);
      		hash["powerId"] = PowerId;
			// A null Input serializes as the text "null", and LoadFromHash parses that back into a
			// null Input, since a bare null token has no type names to check.
			hash["effectInput"] = JsonConvert.SerializeObject(Input, Formatting.None, GameMove.settings);
    	}

    	public override void LoadFromHash(IDictionary<object, object> hash)
    	{
      		base.LoadFromHash(hash);
      		PowerId = System.Convert.ToInt32(hash["powerId"]);
      		
	  		if (hash.ContainsKey("effectInput"))
	  		{
				// ToString of the stored value gives back the JSON text written by SaveToHash.
				JToken token = JToken.Parse(hash["effectInput"].ToString());
				CheckTypeNames(token);
				Input = token.ToObject<EffectInput>(JsonSerializer.Create(GameMove.settings));
	  		}
    	}

    	/// <summary>
    	/// Throws unless every $type at any depth is a string containing a comma, has no '[', and
    	/// names this assembly after the last comma.
    	/// </summary>
    	private static void CheckTypeNames(JToken token)
    	{
      		string assemblyName = typeof(GameMove).Assembly.GetName().Name;
      		JContainer container = token as JContainer;
      		if (container == null)
      		{
        		return;
      		}

      		foreach (JProperty property in container.Descendants().OfType<JProperty>())
      		{
        		if (property.Name != "$type")
        		{
          			continue;
        		}

        		string typeName = property.Value.Type == JTokenType.String ? (string)property.Value : null;
        		int comma = typeName == null ? -1 : typeName.LastIndexOf(',');
        		if (comma < 0 || typeName.IndexOf('[') >= 0 || typeName.Substring(comma + 1).Trim() != assemblyName)
        		{
          			throw new JsonSerializationException("Type '" + property.Value + "' is not a game type.");
        		}
      		}
    	}
  }
}
