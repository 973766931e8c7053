/*
 * Breaks every in-play card that lacks Unbreakable. Then, for the current and the next player in
 * turn, it counts the champion cards in their discard pile and queues a selector effect that puts
 * that many zombie tokens into play for them. The counting happens after the break, so the totals
 * reflect the state it leaves. Both token effects are queued with the source card and its
 * controller.
 */
using System;
using System.Linq;

namespace EpicServerCore {
    /// <summary>
    /// • Break all champions. Each player puts
    /// a zombie token into play for each of their
    /// champions in their discard pile.
    /// </summary>
    [Serializable]
    public class ZombieApocalypse : Effect {
        public ZombieApocalypse() {
        }

        public ZombieApocalypse(ZombieApocalypse src) : base(src) {
        }

        public override GameContext Execute(GameContext gameContext, EffectContext ctx) {
            gameContext.Logger.Log("Executing Zombie Apocalypse effect {0}", GetType().Name);
            // The filter tests only Unbreakable, not card type, so every breakable in-play card is
            // passed to Break.
            gameContext = gameContext.Break(gameContext.State.GetCards(CardLocation.InPlay).Where(c => !c.Is(gameContext.State, "Unbreakable")));
            var players = new[] {TargetSelectorPlayerEnum.Current, TargetSelectorPlayerEnum.Next};
            var playerCurrent = GameState_TargetSelectorPlayer.GetPlayer(gameContext.State, players[0]);
            // Example: two champions in the current player's discard give a token effect with
            // Count "2". A count of 0 still queues an effect.
            var count = gameContext.State.GetCards(CardLocation.Discard, playerCurrent.PlayerId).Count(c => c is Champion);
            var tokensEffect = GetTokenEffect(players[0], count);
            gameContext = gameContext.AddEffect(tokensEffect, ctx.Source, ctx.Source.ControllerId(gameContext.State));

           var playerNext = GameState_TargetSelectorPlayer.GetPlayer(gameContext.State, players[1]);
            count = gameContext.State.GetCards(CardLocation.Discard, playerNext.PlayerId)
                .Count(c => c is Champion);
            tokensEffect = GetTokenEffect(players[1], count);
            gameContext = gameContext.AddEffect(tokensEffect, ctx.Source, ctx.Source.ControllerId(gameContext.State));
            return gameContext;
        }

        public override string Description => "Break all champions, then each player puts a zombie token into play for each champion in their discard pile.";

        /// <summary>
        /// Count is passed as text, and the player is given as a relative selector with an empty
        /// filter list.
        /// </summary>
        private SelectorEffect GetTokenEffect(TargetSelectorPlayerEnum player, int count) {
            return new SelectorEffect {
                FinalEffect = new PutTokenIntoPlay() {
                    Count = count.ToString(),
                    TokenType = "Zombie"
                },
                TargetSelector = new TargetSelector().SetPlayers(new TargetSelectorPlayer {
                    Player = new[] {player},
                    PlayerFilters = new TargetPlayerFilter[0]
                })
            };
        }

        public override Effect Clone() {
            return new ZombieApocalypse(this);
        }
    }
}
