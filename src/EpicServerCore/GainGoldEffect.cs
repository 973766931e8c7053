/*
 * Gives the target player one gold of the configured Alignment. It then records a GainGoldAction
 * and a SetPlayerAction carrying the updated player data.
 */
using System;
using Qualenia.Xml;

namespace EpicServerCore {
    [Serializable]
    public class GainGoldEffect : TargetedEffect {
        public GainGoldEffect() {
        }

        public GainGoldEffect(GainGoldEffect src) : base(src) {
            Alignment = src.Alignment;
        }

        [FromXml(PropertyName = "Alignment")]
        public string Alignment { get; set; }

        public override GameContext ApplyPlayerEffect(GamePlayer target, GameContext gameContext, EffectContext effectCtx) {
            // The player is re-read from the state inside the lambda, so the gold is added to its
            // current value rather than to the passed-in object.
            gameContext = gameContext.WithState(s => { return s.WithPlayer(s.GetPlayer(target.PlayerId).AddGold(1, Alignment));});
            gameContext = gameContext.AddAction(new GainGoldAction(Alignment, effectCtx.Source.StringId,
                effectCtx.Source.Name, target.PlayerId, target.Name, string.Empty));
            return gameContext.AddAction(new SetPlayerAction(gameContext.State.GetPlayerData(target.PlayerId, false)));
        }

        /// <summary>
        /// The amount is a fixed 1 in both the effect and its text.
        /// </summary>
        public override string Description => $"Gain {1} {Alignment} gold";

        public override Effect Clone() {
            return new GainGoldEffect(this);
        }
    }
}
