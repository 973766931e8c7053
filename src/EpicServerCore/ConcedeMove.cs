/*
 * A move in which the player identified by loserId concedes. Execute runs the base step, then ends
 * the game in the other player's favour with EndGameReason.Concede. loserId is carried through
 * both JSON and the hash.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;

namespace EpicServerCore
{
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	public class ConcedeMove : GameMove
    {
		//the json properties are nessary since the server obfuscation messes them up

		[JsonProperty(PropertyName = "loserId")]
        int loserId;

        public ConcedeMove()
        {
        }

        public ConcedeMove(int loserId)
        {
            this.loserId = loserId;
        }

        public override GameContext Execute(GameContext context)
        {
            context = base.Execute(context);

            // The winner is s.OtherPlayer(loserId). For example, with player ids 1 and 2, a
            // loserId of 1 ends the game with player 2 as the winner.
            return context.WithState(s => s.EndGame(s.OtherPlayer(loserId).PlayerId, EndGameReason.Concede));
        }

        public override string GetDescription(GameState state)
        {
            base.GetDescription(state);
            return state.InitiativePlayer.Name + " conceded";
        }

        public override void SaveToHash(IDictionary<object, object> hash)
        {
            base.SaveToHash(hash);
            hash["loserId"] = loserId;
        }

        public override void LoadFromHash(IDictionary<object, object> hash)
        {
            base.LoadFromHash(hash);
            this.loserId = Convert.ToInt32(hash["loserId"]);
        }
    }
}
