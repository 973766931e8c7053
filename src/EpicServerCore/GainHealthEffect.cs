/*
 * Raises a target player's health by an amount taken from HealthToGain. That value is either a
 * whole number or a card target selector whose match count becomes the amount. The state is
 * updated first, then a GainHealthAction and a SetPlayerAction are recorded so the client gets the
 * new total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualenia.Xml;

namespace EpicServerCore {
    [Serializable]
    public class GainHealthEffect : TargetedEffect {
        [FromXml(PropertyName = "HealthToGain")]
        public string HealthToGain = "1";

        public GainHealthEffect() {
        }

        public GainHealthEffect(string healthToGain) {
            HealthToGain = healthToGain;
        }

        public GainHealthEffect(GainHealthEffect src) : base(src) {
            HealthToGain = src.HealthToGain;
        }

        public override GameContext ApplyPlayerEffect(GamePlayer target, GameContext gameContext, EffectContext effectCtx) {
            // Computed once against the state before the change, then used for the state update,
            // the action and the log alike.
            var count = GetHealthGain(gameContext.State);
            gameContext = gameContext.WithState((s) => {
                return s.WithPlayer(s.GetPlayer(target.PlayerId).AddHealth(count));
            });
            var targets = new Dictionary<EffectTarget, int>();
            targets.Add(new EffectTarget(target), count);
            var logs = new List<HealLogData> {
                new HealLogData {
                    Heal = count,
                    SourceName = effectCtx.Source.Name,
                    SourceStringId = effectCtx.Source.StringId,
                    TargetName = target.Name
                }
            };
            gameContext = gameContext.AddAction(new GainHealthAction(targets, logs, string.Empty));
            return gameContext.AddAction(new SetPlayerAction(gameContext.State.GetPlayerData(target.PlayerId, false)));
        }

        private int GetHealthGain(GameState state) {
            int count;
            // Example: "3" yields 3 directly. Any text that is not an integer is parsed as a card
            // selector and yields the number of cards it matches, which is 0 when none match.
            if (Int32.TryParse(HealthToGain, out count)) {
                return count;
            }

            var selector = CardRepository.ParseCardsTargetSelector(HealthToGain);
            return selector.GetCardTargets(state).Count();
        }

        public override string Description => $"Gain {HealthToGain} health";

        public override Effect Clone() {
            return new GainHealthEffect(this);
        }
    }
}
