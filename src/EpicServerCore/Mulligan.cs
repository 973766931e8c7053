/*
 * Lets the owner of the source pick up to five cards from their hand. The picks are moved into the
 * deck in a random order, the same number of cards is drawn, and the owner's health drops by that
 * number. GetTargets offers every card in the owner's hand, and choosing none leaves the game
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualenia.Core;

namespace EpicServerCore {
    /// <summary>
    /// • Choose any number of cards. Put those cards to the bottom
    /// of your deck. Draw that many cards. Lose 1 health for each card chosen.
    /// </summary>
    [Serializable]
    public class Mulligan : TargetedEffect {
        public Mulligan() {
            MinTargets = 0;
            MaxTargets = 5;
            AiTargetMode = AiTargetMode.Ai;
        }

        public Mulligan(Mulligan src) : base(src) {
        }

        /// <summary>
        /// queuePlayerId is not used; the choices always come from the source owner's hand.
        /// </summary>
        public override List<EffectTarget> GetTargets(GameState state, GameCard source, int queuePlayerId) {
            return state.GetCards(CardLocation.Hand, source.OwnerId).Select(c => new EffectTarget(c, state)).ToList();
        }

        public override GameContext Execute(GameContext gameContext, EffectContext ctx) {
            gameContext.Logger.Log("Executing Mulligan effect {0}", GetType().Name);
            var effectCtx = ctx as TargetedEffectContext;
            var player = gameContext.State.GetPlayer(ctx.Source.OwnerId);
            var targets = effectCtx.Targets;
            if (!targets.Any())
                return gameContext;
            var cardsToShuffle = new List<GameCard>();
            // The picks are shuffled with the game state's Random before the move, so their order
            // in the deck does not follow the order of selection.
            foreach (var target in targets.ShuffleList(gameContext.State.Random)) {
                var card = gameContext.State.GetCard<GameCard>(target.Id);
                cardsToShuffle.Add(card);
            }
            gameContext = gameContext.MoveCards(cardsToShuffle, CardLocation.Deck, MoveCardReason.Mulligan, true);
            // Example: choosing 3 cards draws 3 and costs 3 health. Choosing 0 has already
            // returned above.
            gameContext = gameContext.DrawCards(player.PlayerId, targets.Count);
            player = gameContext.State.GetPlayer(ctx.Source.OwnerId);
            // Health is lowered on the player as it stands after the draw, then written back and
            // sent to the client.
            var newPlayer = gameContext.State.GetPlayer(player.PlayerId).AddHealth(-targets.Count);
            gameContext = gameContext.WithState((s) => {
                return s.WithPlayer(newPlayer);
            });
            gameContext = gameContext.AddAction(new SetPlayerAction(gameContext.State.GetPlayerData(newPlayer.PlayerId, false)));
            return gameContext;
        }

        public override string Description => "Choose any number of cards. Put those cards to the bottom of your deck. Draw that many cards. Lose 1 health for each card chosen.";

        public override Effect Clone() {
            return new Mulligan(this);
        }
    }
}
