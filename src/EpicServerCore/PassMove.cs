/*
 * The initiative player passes: the move sets that player's pass type in the state and then calls
 * the context's Pass. The pass type round-trips through JSON and through the hash.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Reflection;

namespace EpicServerCore
{
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	public class PassMove : GameMove
  	{
    	[JsonProperty(PropertyName = "passType")]
    	private PassEnum passType;

    	public PassMove()
    	{
    	}

	  	public PassMove(PassEnum passType)
	  	{
	    	this.passType = passType;
	  	}

	  	public override GameContext Execute(GameContext context)
	  	{
	    	context = base.Execute(context);
	    	// The pass type is set first so that Pass sees the updated player.
	    	context = context.WithState(s => s.WithPlayer(s.InitiativePlayer.SetPassType(passType)));
	      	return context.Pass();
	  	}

	  	public override string GetDescription(GameState state)
	  	{
	   		base.GetDescription(state);
	    	var desc = state.InitiativePlayer.Name + " passed";
	    	return desc;
	  	}

	  	public override void SaveToHash(IDictionary<object, object> hash)
	  	{
			base.SaveToHash(hash);

			// Stored as the enum value; LoadFromHash parses its ToString form, which is the member
			// name.
			hash["passType"] = passType;
		}

	  	public override void LoadFromHash(IDictionary<object, object> hash)
	  	{
            base.LoadFromHash(hash);
	    	// Throws if the text is neither a member name nor a number of PassEnum.
	    	passType = (PassEnum) System.Enum.Parse(typeof(PassEnum), hash["passType"].ToString());
	  	}
  	}

}
