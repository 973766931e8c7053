/*
 * Finds the player target and counts the champion cards in that player's discard pile. It then
 * queues two selector effects: a health gain of that count for the source's controller, and a mass
 * banish with shuffle of the target player's discard pile. With no player target it returns the
 * context unchanged. Both effects are queued rather than run here, with the source card and its
 * controller attached.
 */
using System;
using System.Linq;

namespace EpicServerCore {
    /// <summary>
    /// • Gain 1 health for each champion card in target player's discard pile. • Banish that discard pile.
    /// </summary>
    [Serializable]
    public class HeinousFeast : TargetedEffect {
        public HeinousFeast() {
        }

        public HeinousFeast(TargetedEffect src) : base(src) {
        }

        public override GameContext Execute(GameContext gameContext, EffectContext ctx) {
            gameContext.Logger.Log("Executing HeinousFeast effect {0}", GetType().Name);
            var effectCtx = ctx as TargetedEffectContext;
            var player = effectCtx.Targets.FirstOrDefault(t => t.TargetType == TargetType.Player);
            if (player == null)
                return gameContext;
            // The count is fixed now and baked into the heal as a string, so later changes to the
            // discard pile do not alter it. Example: three champions and two events in the discard
            // give a heal of 3.
            var cardsNumber = gameContext.State.GetCards(CardLocation.Discard, player.Id).OfType<Champion>().Count();
            // Current or Next is chosen by comparing the current player with the source's
            // controller, so the heal goes to whoever controls the source.
            var healEffect = new SelectorEffect {
                FinalEffect = new GainHealthEffect(cardsNumber.ToString()),
                TargetSelector = new TargetSelector().SetPlayers(new TargetSelectorPlayer {
                    Player = new[]
                        {gameContext.State.CurrentPlayerId == ctx.Source.ControllerId(gameContext.State) ? TargetSelectorPlayerEnum.Current : TargetSelectorPlayerEnum.Next},
                    PlayerFilters = new TargetPlayerFilter[0]
                })
            };
            gameContext = gameContext.AddEffect(healEffect, ctx.Source, ctx.Source.ControllerId(gameContext.State));
            // The discard pile is also picked by relative position: Current when the target player
            // is the current player, otherwise Next.
            var scrapDiscard = new SelectorEffect {
                FinalEffect = new BanishTargetEffect {
                    Mass = true,
                    Shuffle = true
                },
                TargetSelector = CardRepository.ParseCardsTargetSelector(
                    $"{(gameContext.State.CurrentPlayerId == player.Id ? "Current" : "Next")}.Discard")
            };
            gameContext = gameContext.AddEffect(scrapDiscard, ctx.Source, ctx.Source.ControllerId(gameContext.State));
            return gameContext;
        }

        public override string Description => "Gain 1 health for each champion card in target player's discard pile. Banish that discard pile.";

        public override Effect Clone() {
            return new HeinousFeast(this);
        }
    }
}
