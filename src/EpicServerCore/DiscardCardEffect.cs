/*
 * Moves chosen cards to the discard pile. The targeting constructor sets up a choice of between
 * minTargets and maxTargets cards from the current player's hand. After each move, the card's
 * ThisCardDiscarded triggers fire only when EndOfTurn is false and the source's controller differs
 * from the card's controller.
 */
using System;
using System.Collections.Generic;
using Qualenia.Object;

namespace EpicServerCore {
    [Serializable]
    public class DiscardCardEffect : TargetedEffect {
        /// <summary>
        /// When true, no ThisCardDiscarded triggers are run for the discarded cards.
        /// </summary>
        public bool EndOfTurn;

        public DiscardCardEffect() {
            AiTargetMode = AiTargetMode.Ai;
            TargetEffectType = "Discard";
        }

        /// <summary>
        /// The cards to discard are chosen from the current player's hand.
        /// </summary>
        public DiscardCardEffect(int minTargets, int maxTargets, bool endOfTurn = false) {
            EndOfTurn = endOfTurn;
            TargetEffectType = "Discard";
            AiTargetMode = AiTargetMode.Ai;
            MaxTargets = maxTargets;
            MinTargets = minTargets;
            TargetSelector = new TargetSelector().SetLocations(new TargetSelectorLoc {
                Loc = new CardLocation[] { CardLocation.Hand },
                Player = new TargetSelectorPlayerEnum[] { TargetSelectorPlayerEnum.Current }
            }.SetCardFilters());
        }

        public DiscardCardEffect(DiscardCardEffect src) : base(src) {
            EndOfTurn = src.EndOfTurn;
        }

        public override GameContext ApplyCardEffect(IEnumerable<GameCard> targets, GameContext gameContext, EffectContext effectCtx) {
            foreach (var target in targets) {
                gameContext = gameContext.MoveCard(target, CardLocation.Discard, MoveCardReason.Discard);
                // Both controllers are read after the move. Example: if the source's controller
                // differs from the controller of two discarded cards, the trigger runs for each;
                // if it is the same, none run.
                if (!EndOfTurn && effectCtx.Source.ControllerId(gameContext.State) != target.ControllerId(gameContext.State))  {
                    gameContext = gameContext.DoTriggers(target, TriggerTime.ThisCardDiscarded);
                }
            }

            return gameContext;
        }

        public override string Description {
            get {
                // The plural form is used only for MaxTargets above 1, so MaxTargets 0 also gets
                // the singular form.
                var txt = $"Discard {StringUtils.NumberToWords(MaxTargets)} card";
                if (MaxTargets > 1)
                    txt += "s";
                return txt;
            }
        }

        public override Effect Clone() {
            return new DiscardCardEffect(this);
        }
    }
}
