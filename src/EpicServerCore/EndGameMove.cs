/*
 * Ends the game with a winner id and a reason, applied to the state through WithState after the
 * shared base step. The reason is Timer unless the two-argument constructor sets it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Reflection;

namespace EpicServerCore
{
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	public class EndGameMove : GameMove
	{
		public EndGameMove()
    	{
    	}

    	public EndGameMove(int winnerId)
    	{
      		this.winnerId = winnerId;
    	}

		public EndGameMove(int winnerId, EndGameReason reason)
    	{
			this.winnerId = winnerId;
      		this.reason = reason;
    	}

	  	[JsonProperty(PropertyName = "winnerId")]
	  	private int winnerId;

		[JsonProperty(PropertyName = "reason")]
		private EndGameReason reason = EndGameReason.Timer;

		public override GameContext Execute(GameContext context)
    	{
      		context = base.Execute(context);
      		// EndGame receives winnerId and reason unchanged.
      		context = context.WithState(s => s.EndGame(winnerId, reason));

      		return context;
    	}

    	public override string GetDescription(GameState state)
    	{
      		base.GetDescription(state);

      		// The text names the initiative player, not the winner.
      		return state.InitiativePlayer.Name + " ended game";
    	}

    	public override void SaveToHash(IDictionary<object, object> hash)
    	{
      		base.SaveToHash(hash);

      		hash["winnerId"] = winnerId;
    	}

    	public override void LoadFromHash(IDictionary<object, object> hash)
    	{
      		base.LoadFromHash(hash);

      		// Only winnerId is read back from the hash; reason keeps the value it already holds.
      		winnerId = System.Convert.ToInt32(hash["winnerId"]);
    	}
  	}
}
