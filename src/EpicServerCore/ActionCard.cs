/*
 * Describes, for one card, which kinds of move its owner may make with it, and checks a proposed
 * move against those flags. MoveValid matches the move's runtime type and requires two things: the
 * matching flag, and that the move names this card's Id (or, for powers, one of its power ids).
 * Move types it does not recognise pass. Evals holds scored options that are kept out of
 * serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace EpicServerCore
{
    [Serializable]
    [Obfuscation(ApplyToMembers = true, Exclude = false)]
    public class ActionCard
    {
        [NonSerialized]
        [JsonIgnore]
        public List<CardEval> Evals = new List<CardEval>();

        public ActionCard() { }
        public int Id { get; set; }
        public CardData Card { get; set; }
        public bool CanPlay { get; set; }
        public bool CanAttack { get; set; }
        public bool CanBlock { get; set; }
        public bool CanUsePowers { get; set; }

        /// <summary>
        /// Returns the eval with the largest Weight, or null when Evals is empty.
        /// </summary>
        [JsonIgnore]
        public CardEval HighestEval { get { return Evals.OrderByDescending(e => e.Weight).FirstOrDefault(); } }
        public bool MoveValid(GameMove move)
        {
            if (move is PlayCardMove)
                return CanPlay && ((PlayCardMove)move).CardId == Id;
            if (move is DeclareAttackersMove)
                return CanAttack && ((DeclareAttackersMove)move).Attackers.Contains(Id);
            if (move is DeclareBlockersMove)
                return CanBlock && ((DeclareBlockersMove)move).Blockers.Contains(Id);
            // Powers must be non-null here whenever CanUsePowers is true, because Any is only
            // reached after the flag passes.
            if (move is PlayPowerMove)
                return CanUsePowers && Powers.Any(p => p.Id == ((PlayPowerMove)move).PowerId);
            if (move is AssignDamageMove)
                return AssignDamageTarget && ((AssignDamageMove)move).Assignments.Any(a => a.TargetId == Id);

            return true;
        }
        public int MinDamage { get; set; }
        public bool AssignDamageTarget { get; set; }
        public List<PowerData> Powers { get; set; }
        public EffectInfo Effect { get; set; }
        public List<EffectInput> EffectInputs { get; set; }

        /// <summary>
        /// True when at least one flag allows an action, including being a damage assignment
        /// target.
        /// </summary>
        public bool HasActions { get { return CanPlay || CanAttack || CanBlock || CanUsePowers || AssignDamageTarget; } }

        public override string ToString()
        {
            return string.Format("[ActionCard: CardId={0}, CanPlay={1}, CanAttack={2}, CanBlock={3}, CanUsePowers={4}]", this.Card.Id, CanPlay, CanAttack, CanBlock, CanUsePowers);
        }
    }

}
