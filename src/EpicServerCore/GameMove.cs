/*
 * Base of every game move. Subclasses override Execute to run this shared step first and then
 * change the GameContext, and override GetDescription, SaveToHash and LoadFromHash to add their
 * own text and keys. The shared step calls the Init hook and records both players' turn numbers,
 * which SaveToHash then writes together with the type name and core version. Serialize and
 * Deserialize convert moves to and from JSON with embedded type names, and Deserialize checks
 * every $type entry before any object is built.
 */
using com.belvaro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace EpicServerCore
{
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	public class GameMove
	{
		protected int coreVersion = EpicConfig.coreVersion;

  		/// <summary>
  		/// Exposes every instance property and field, public or not, as a JSON member; fields are
  		/// included alongside properties.
  		/// </summary>
  		public class MyContractResolver : DefaultContractResolver
  		{
			protected override System.Collections.Generic.IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(System.Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
			{
				var props = type.GetProperties(
					System.Reflection.BindingFlags.Public
					| System.Reflection.BindingFlags.NonPublic
					| System.Reflection.BindingFlags.Instance)
				  .Select(p => CreateProperty(p, memberSerialization)).Union(
				type.GetFields(
					System.Reflection.BindingFlags.Public 
					| System.Reflection.BindingFlags.NonPublic 
					| System.Reflection.BindingFlags.Instance)
				.Select(f=> CreateProperty(f, memberSerialization))).ToList();
				// Forcing Writable lets private setters and non-public fields be filled when
				// deserializing.
				props.ForEach(p => { p.Writable = true; p.Readable = true; });
				return props;
		  	}
  		}

  		/// <summary>
  		/// TypeNameHandling.Objects writes a $type for each object so that the concrete subclass
  		/// can be rebuilt; the Simple assembly style writes assembly names without version details.
  		/// </summary>
  		public static JsonSerializerSettings settings = new JsonSerializerSettings
  		{
	      	TypeNameHandling = TypeNameHandling.Objects,
			TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple
		};

  		public GameMove()
    	{
    	}

    	[JsonIgnore]
    	public int SenderIdx;

    	/// <summary>
    	/// Marked JsonIgnore, so it is not carried through Serialize and Deserialize.
    	/// </summary>
    	[JsonIgnore]
    	public float StateValue { get; set; }

		public int GetPlayer1Health(GameContext context)
		{
			// First and Last are the same player when the list holds only one player.
			return context.State.Players.First().Health;
		}

		public int GetPlayer2Health(GameContext context)
		{
			return context.State.Players.Last().Health;
		}

    	protected int p1turnnumber;
    	protected int p2turnnumber;

    	public virtual void Init()
    	{
    	}

    	public virtual GameContext Execute(GameContext context)
    	{
			Init();

			// Indexes 0 and 1 are read on every run, so the state must hold at least two players.
			this.p1turnnumber = context.State.Players[0].TurnNumber;
			this.p2turnnumber = context.State.Players[1].TurnNumber;

			return context;
    	}

    	public virtual string GetDescription(GameState state)
    	{
			Init();

			// While triggers are resolving, the resolving player is named instead of the
			// initiative player; the trailing space lets subclasses append their verb directly.
			var playerId = state.ResolvingTriggers ? state.ResolvingPlayerId : state.InitiativePlayer.PlayerId;
			return state.GetPlayer(playerId).Name + " ";
    	}

    	public virtual void SaveToHash(IDictionary<object, object> hash)
    	{
      		// GetType().Name is the short class name, without the namespace.
      		hash["type"] = GetType().Name;
      		hash["coreVersion"] = EpicConfig.coreVersion;
			hash["p1turnnumber"] = this.p1turnnumber;
			hash["p2turnnumber"] = this.p2turnnumber;
    	}

    	public virtual void LoadFromHash(IDictionary<object, object> hash)
    	{
    	}

    	public static string Serialize(GameMove m)
    	{
      		// Compact JSON with $type entries, as set in settings.
      		return JsonConvert.SerializeObject(m, Formatting.None, settings);
    	}

    	/// <summary>
    	/// Walks every property at any depth and throws unless each $type value is a string
    	/// containing a comma, contains no '[' (as generic and array names do), and names this
    	/// assembly after the last comma; e.g. "EpicServerCore.PassMove, EpicServerCore" passes
    	/// when this assembly is named EpicServerCore.
    	/// </summary>
    	protected static void CheckTypeNames(JToken token)
    	{
      		string assemblyName = typeof(GameMove).Assembly.GetName().Name;
      		JContainer container = token as JContainer;
      		// A bare value such as a number or null has no properties to check.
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

    	public static GameMove Deserialize(string v)
    	{
      		JToken token = JToken.Parse(v);
      		// Type names are checked on the parsed tree before ToObject creates any object from
      		// them.
      		CheckTypeNames(token);
      		GameMove result = token.ToObject<GameMove>(JsonSerializer.Create(settings));

      		// ToObject gives null for JSON null, which is turned into an exception here.
      		if (result == null)
      		{
        		throw new Exception("Unable to deserialize GameMove " + v);
      		}

      		return result;
    	}
  	}
}
