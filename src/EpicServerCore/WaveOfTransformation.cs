using System;
using System.Linq;

namespace EpicServerCore {
    /// <summary>
    /// • Banish all champion cards in play face down. Each player puts a
    /// wolf token into play for each card they had in play.
    /// </summary>
    [Serializable]
    public class WaveOfTransformation : Effect {
        public WaveOfTransformation() {
            
        }

        public WaveOfTransformation(WaveOfTransformation src) : base(src) {
            
        }

        /// <summary>
        /// Champions go to the deck with reason Banish, and tokens are counted per player. Example:
        /// 3 champions in play gives 3 wolf tokens.
        /// </summary>
        public override GameContext Execute(GameContext gameContext, EffectContext ctx) {
            gameContext.Logger.Log("Executing Wave Of Transformation effect {0}", GetType().Name);
            var players = new[] {TargetSelectorPlayerEnum.Current, TargetSelectorPlayerEnum.Next};
            foreach (var playerSelector in players) {
                var player = GameState_TargetSelectorPlayer.GetPlayer(gameContext.State, playerSelector);
                var cards = gameContext.State.GetCards(CardLocation.InPlay, player.PlayerId).Where(c => c is Champion).ToList();
                // Each player's cards are read just before their own move, so one player's cards
                // never count for the other.
                gameContext = gameContext.MoveCards(cards, CardLocation.Deck, MoveCardReason.Banish, true);
                var tokensEffect = GetTokenEffect(playerSelector, cards.Count);
                gameContext = gameContext.AddEffect(tokensEffect, ctx.Source, ctx.Source.ControllerId(gameContext.State));
            }
            return gameContext;
        }

        public override string Description => "Transform each champion into a wolf token.";

        private SelectorEffect GetTokenEffect(TargetSelectorPlayerEnum player, int count) {
            var selector = new SelectorEffect {
                FinalEffect = new PutTokenIntoPlay() {
                    Count = count.ToString(),
                    TokenType = "Wolf"
                },
                TargetSelector = new TargetSelector().SetPlayers(new TargetSelectorPlayer {
                    Player = new[] {player},
                    PlayerFilters = new TargetPlayerFilter[0]
                })
            };

            return selector;
        }

        public override Effect Clone() {
            return new WaveOfTransformation(this);
        }
    }
}
