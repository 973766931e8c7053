/*
 * Banishes a target champion and gives its controller health equal to its offense. That player
 * also draws two cards when they control the source. Offense and controller are read before the
 * banish. The GainHealthAction, the health update and the SetPlayerAction follow, and the draw
 * comes last. Without a card target nothing happens.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore {
    /// <summary>
    /// • Banish target champion. Its controller gains health
    /// equal to its offense. If you were
    /// the champion's controller, draw two cards.
    /// </summary>
    [Serializable]
    public class VitalMission : TargetedEffect {
        public VitalMission() {
        }

        public VitalMission(TargetedEffect src) : base(src) {
        }

        public override GameContext Execute(GameContext gameContext, EffectContext ctx) {
            gameContext.Logger.Log("Executing VitalMission effect {0}", GetType().Name);
            var effectCtx = ctx as TargetedEffectContext;
            var targetSelect = effectCtx.Targets.FirstOrDefault(t => t.TargetType == TargetType.Card);
            if (targetSelect == null)
                return gameContext;
            var target = gameContext.State.GetCard<Champion>(targetSelect.Id);
            // Read before the banish so that both values describe the champion as it stood before
            // leaving play.
            var healAmount = target.Offense(gameContext.State, true);
            var healReceiver = target.ControllerId(gameContext.State);

            gameContext = gameContext.Banish(new List<GameCard> {target});
            var targets = new Dictionary<EffectTarget, int> {
                {
                    new EffectTarget(healReceiver, TargetType.Player), healAmount
                }
            };

            var logs = new List<HealLogData> {
                new HealLogData {
                    Heal = healAmount,
                    SourceName = ctx.Source.Name,
                    SourceStringId = ctx.Source.StringId,
                    TargetName = gameContext.State.GetPlayer(healReceiver).Name
                }
            };
            // The action is recorded before the state changes, while the SetPlayerAction below
            // carries the health after the change.
            gameContext = gameContext.AddAction(new GainHealthAction(targets, logs, string.Empty));
            gameContext = gameContext.WithState((s) => {
                return s.WithPlayer(s.GetPlayer(healReceiver).AddHealth(healAmount));
            });
            gameContext = gameContext.AddAction(new SetPlayerAction(gameContext.State.GetPlayerData(healReceiver, false)));
            // Example: a champion with offense 4 controlled by the opponent gives the opponent 4
            // health and no draw. If the source's controller controlled it, that player gains 4
            // and draws 2.
            if (ctx.Source.ControllerId(gameContext.State) == healReceiver) {
                gameContext = gameContext.DrawCards(healReceiver, 2);
            }
            return gameContext;
        }


        public override string Description => "Banish target champion. Its controller gains health equal to its offense. If you were the champion's controller, draw two cards.";

        public override Effect Clone() {
            return new VitalMission(this);
        }
    }
}
