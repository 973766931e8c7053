/*
 * A game move that holds a card name, a player selector and a card location, and carries them
 * through JSON and a hash dictionary. Execute returns the context it receives unchanged, so
 * applying the move alters no game state. GetDescription and SaveToHash expose the card name and
 * player.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EpicServerCore
{
    [Obfuscation(ApplyToMembers = false, Exclude = true)]
    public class AddCardMove : GameMove
    {
        //the json properties are nessary since the server obfuscation messes them up

        [JsonProperty(PropertyName = "cardName")]
        private string cardName;
        [JsonProperty(PropertyName = "player")]
        private TargetSelectorPlayerEnum player;
        [JsonProperty(PropertyName = "location")]
        private CardLocation location;

        /// <summary>
        /// Parameterless constructor: cardName stays null and both enums stay at their zero values
        /// until LoadFromHash or JSON deserialization fills them.
        /// </summary>
        public AddCardMove()
        {
            
        }

        public AddCardMove(string name, CardLocation location = CardLocation.Hand, TargetSelectorPlayerEnum player = TargetSelectorPlayerEnum.Initiative)
        {
            cardName = name;
            this.player = player;
            this.location = location;
        }

        public override GameContext Execute(GameContext context)
        {
            return context;
        }


        public override string GetDescription(GameState state)
        {
            return base.GetDescription(state) + string.Format(" | Added [{0}] card to [{1}] hand", cardName, player);
        }

        public override void SaveToHash(System.Collections.Generic.IDictionary<object, object> hash)
        {
            base.SaveToHash(hash);
            hash["cardName"] = cardName;
            // The enum is stored by name, for example "Initiative", and LoadFromHash parses that
            // name back with Enum.Parse.
            hash["player"] = player.ToString();
        }

        public override void LoadFromHash(System.Collections.Generic.IDictionary<object, object> hash)
        {
            base.LoadFromHash(hash);
            this.cardName = hash["cardName"].ToString();
            this.player = (TargetSelectorPlayerEnum)Enum.Parse(typeof(TargetSelectorPlayerEnum), hash["player"].ToString());
        }

    }


    
}
