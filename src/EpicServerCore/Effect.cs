/*
 * Base class of all card effects. It holds the settings loaded from XML that every effect shares,
 * a do-nothing Execute for subclasses to override, and a factory that maps a type name to a new
 * instance. Subclasses override Clone so that copies keep their concrete type, because
 * EffectContext clones the effect it is given.
 */
using System;
using Qualenia.Xml;

namespace EpicServerCore
{
    [Serializable]
    public class Effect
    {
        [FromXml(PropertyName = "ExecutingPlayer")]
        public TargetSelectorPlayerEnum ExecutingPlayer = TargetSelectorPlayerEnum.Controller;
        [FromXml(PropertyName = "Time")]
        public DelayedEffectTime Time;
        [FromXml(PropertyName = "Stackable")]
        public bool Stackable;

        public Effect()
        {
        }

        /// <summary>
        /// Subclass copy constructors chain to this one, so any new shared field must be copied
        /// here or clones will lose it.
        /// </summary>
        public Effect(Effect src)
        {
            Time = src.Time;
            ExecutingPlayer = src.ExecutingPlayer;
            Stackable = src.Stackable;
            Text = src.Text;
            StringId = src.StringId;
        }

        /// <summary>
        /// Returns the context unchanged; subclasses return a new context built from it.
        /// </summary>
        public virtual GameContext Execute(GameContext gameContext, EffectContext ctx)
        {
            // base does nothing
            return gameContext;
        }

        [FromXml(PropertyName = "Text")]
        public string Text { get; set; }

        [FromXml(PropertyName = "StringId")]
        public string StringId { get; set; }

        /// <summary>
        /// An empty Text falls back to ToString, which gives the type name unless a subclass
        /// overrides ToString.
        /// </summary>
        public virtual string Description => string.IsNullOrEmpty(Text) ? ToString() : Text;

        /// <summary>
        /// Subclasses must override this; otherwise a clone comes back as a plain Effect and its
        /// specific behaviour is lost.
        /// </summary>
        public virtual Effect Clone()
        {
            return new Effect(this);
        }

        /// <summary>
        /// The match is exact and case-sensitive, and each instance is built with its parameterless
        /// constructor, so it starts with field defaults.
        /// </summary>
        public static Effect GetInstance(string type)
        {
            switch (type)
            {
                case "AssignDamageEffect":
                    return new AssignDamageEffect();
                case "ChoiceEffect":
                    return new ChoiceEffect();
                case "EmptyEffect":
                    return new EmptyEffect();
                case "MistGuideHerald":
                    return new MistGuideHerald();
                case "Recall":
                    return new Recall();
                case "SelectorEffect":
                    return new SelectorEffect();
                case "SequenceEffect":
                    return new SequenceEffect();
                case "TargetedEffect":
                    return new TargetedEffect();
                case "WaveOfTransformation":
                    return new WaveOfTransformation();
                case "ZombieApocalypse":
                    return new ZombieApocalypse();
                case "AddCounterEffect":
                    return new AddCounterEffect();
                case "ArcaneResearch":
                    return new ArcaneResearch();
                case "BanishTargetEffect":
                    return new BanishTargetEffect();
                case "BreakTargetChampionEffect":
                    return new BreakTargetChampionEffect();
                case "Buff":
                    return new Buff();
                case "BuffEffect":
                    return new BuffEffect();
                case "DealDamageToTargetEffect":
                    return new DealDamageToTargetEffect();
                case "DiscardCardEffect":
                    return new DiscardCardEffect();
                case "DrawCardsEffect":
                    return new DrawCardsEffect();
                case "GainGoldEffect":
                    return new GainGoldEffect();
                case "GainHealthEffect":
                    return new GainHealthEffect();
                case "Grant":
                    return new Grant();
                case "GrantEffect":
                    return new GrantEffect();
                case "HastyRetreat":
                    return new HastyRetreat();
                case "HeinousFeast":
                    return new HeinousFeast();
                case "LessonLearned":
                    return new LessonLearned();
                case "LocationRestrictedTargetedEffect":
                    return new LocationRestrictedTargetedEffect();
                case "Loyalty2Effect":
                    return new Loyalty2Effect();
                case "LoyaltyEffect":
                    return new LoyaltyEffect();
                case "MoveCardEffect":
                    return new MoveCardEffect();
                case "Mulligan":
                    return new Mulligan();
                case "PlayerDrivenEffect":
                    return new PlayerDrivenEffect();
                case "PositionTargetEffect":
                    return new PositionTargetEffect();
                case "PullTriggerEffect":
                    return new PullTriggerEffect();
                case "PutIntoPlayEffect":
                    return new PutIntoPlayEffect();
                case "PutTokenIntoPlay":
                    return new PutTokenIntoPlay();
                case "StandAlone":
                    return new StandAlone();
                case "TargetedLuaEffect":
                    return new TargetedLuaEffect();
                case "TargetedSeqEffect":
                    return new TargetedSeqEffect();
                case "TransformEffect":
                    return new TransformEffect();
                case "Turn":
                    return new Turn();
                case "UnquenchableThirst":
                    return new UnquenchableThirst();
                case "VitalMission":
                    return new VitalMission();
                case "Wither":
                    return new Wither();
                // Unknown names, including the base name "Effect", throw; a new effect class has
                // to be added here before it can be created by name.
                default:
                    throw new Exception($"Can't find type {type} of Effect");
            }
        }
    }
}
