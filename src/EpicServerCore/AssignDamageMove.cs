/*
 * A game move that carries a list of damage assignments. Execute runs the base GameMove step
 * first, then passes the list to GameContext.AssignDamage and returns the resulting context. The
 * list uses the "Assignments" key both as JSON and in the hash. SaveToHash stores it as an array,
 * and LoadFromHash expects a JToken that it converts back into a list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EpicServerCore
{
    [Obfuscation(ApplyToMembers = false, Exclude = true)]
    public class AssignDamageMove : GameMove
    {
        //the json properties are nessary since the server obfuscation messes them up

        [JsonProperty(PropertyName = "Assignments")]
        public List<DamageAssignment> Assignments;

        public AssignDamageMove()
        {
        }

        public AssignDamageMove(List<DamageAssignment> assignments)
        {
            Assignments = assignments;
        }


        public override GameContext Execute(GameContext context)
        {
            context = base.Execute(context);

            return context.AssignDamage(Assignments);
        }

        public override string GetDescription(GameState state)
        {
            // Picks each card in the state that has an assignment and formats the first assignment
            // whose Card.Id matches it. SelectMany flattens every formatted string into
            // characters, and new string joins them with no separator between cards.
            return base.GetDescription(state) + " | Assigned damage: " + new string(state.AllCards.Where(c => Assignments.Any(a => a.Card.Id == c.Id)).SelectMany(c => string.Format("{0} - {1} normal damage, {2} breakthrough damage", c.Name, Assignments.First(a => a.Card.Id == c.Id).NormalDamage, Assignments.First(a => a.Card.Id == c.Id).BreakthroughDamage)).ToArray());
        }

        public override void SaveToHash(System.Collections.Generic.IDictionary<object, object> hash)
        {
            base.SaveToHash(hash);
            hash["Assignments"] = (Assignments.ToArray());
        }

        public override void LoadFromHash(System.Collections.Generic.IDictionary<object, object> hash)
        {
            base.LoadFromHash(hash);
            this.Assignments = new List<DamageAssignment>((hash["Assignments"] as JToken).ToObject<DamageAssignment[]>());
        }

    }

}
