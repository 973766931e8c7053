/*
 * Defines the shapes of player input that resolve a pending effect: a choice index, a list of
 * damage assignments, or a list of targets. EffectTarget identifies a card or player target along
 * with its controller and owner ids, and carries evaluation data that is left out of JSON output.
 */
using System;
using System.Collections.Generic;

namespace EpicServerCore
{
    [Serializable]
    public class EffectInput
    {
        public EffectInput()
        {

        }   
    }

    [Serializable]
    public class ChoiceEffectInput : EffectInput
    {
        /// <summary>
        /// ChoiceIndex is stored as given, with no range check.
        /// </summary>
        public ChoiceEffectInput(int choiceIdx)
        {
            ChoiceIndex = choiceIdx;
        }
        public int ChoiceIndex { get; set; }
    }

    [Serializable]
    public class AssignDamageEffectInput : EffectInput
    {
        public AssignDamageEffectInput(List<DamageAssignment> assignments)
        {
            Assignments = assignments;
        }

        public List<DamageAssignment> Assignments { get; set; }
    }

    [Serializable]
    public class TargetedEffectInput : EffectInput
    {
        public TargetedEffectInput(List<EffectTarget> targets)
        {
            Targets = targets;
        }

        /// <summary>
        /// The private setter means the list can only be replaced through the constructor, though
        /// its contents can still change.
        /// </summary>
        public List<EffectTarget> Targets { get; private set; }
    }

    [Serializable]
    public class EffectTarget
    {
        /// <summary>
        /// ControllerId and OwnerId stay 0 with this constructor.
        /// </summary>
        public EffectTarget(int id, TargetType targetType = TargetType.Card)
        {
            Id = id;
            TargetType = targetType;
        }

        public EffectTarget(GameCard card, GameState state)
        {
            Id = card.Id;
            TargetType = TargetType.Card;
            // The controller is read from the given state, so it can differ from OwnerId.
            ControllerId = card.ControllerId(state);
            OwnerId = card.OwnerId;
        }

        /// <summary>
        /// For a player target, the id, controller and owner are all the player's id.
        /// </summary>
        public EffectTarget(GamePlayer player)
        {
            Id = player.PlayerId;
            TargetType = TargetType.Player;
            ControllerId = player.PlayerId;
            OwnerId = player.PlayerId;
        }

        public EffectTarget()
        {
        }

        public EffectTarget(EffectTarget src)
        {
            Id = src.Id;
            TargetType = src.TargetType;
            ControllerId = src.ControllerId;
            // The Evals list is shared with the source, not copied.
            Evals = src.Evals;
            HighestEval = src.HighestEval;
            OwnerId = src.OwnerId;
        }

		public int Id { get; set; }

		public TargetType TargetType { get; set; }

		public int ControllerId { get; set; }

		public int OwnerId { get; set; }

		/// <summary>
		/// Not serialized to JSON, so these values are lost when a target goes through Newtonsoft
		/// serialization.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public List<CardEval> Evals = new List<CardEval>();

		[Newtonsoft.Json.JsonIgnore]
		public CardEval HighestEval { get; set; }
	}
}
