/*
 * Exposes a small set of game operations to MoonSharp scripts through a wrapper that holds a
 * GameContext and the card running the script. Every public method replaces the held gameContext
 * with the context its call returns, so a script's changes accumulate only in that field. Members
 * marked MoonSharpHidden are not visible to scripts. The Queue methods build a targeted effect and
 * pass it to WrapIntoSelector, which parses the selector string and adds the effect under a new
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MoonSharp.Interpreter;

namespace EpicServerCore
{
    [Obfuscation(ApplyToMembers = false, Exclude = true)]
    [MoonSharpUserData]
    public class GameContextProxy
    {
        [MoonSharpHidden]
        public GameContext gameContext;
        /// <summary>
        /// The card recorded as the source of every property granted and every effect queued
        /// through this proxy.
        /// </summary>
        [MoonSharpHidden]
        private GameCard source;

        [MoonSharpHidden]
        public GameContextProxy(GameContext gameContext, GameCard src)
        {
            this.gameContext = gameContext;
            this.source = src;
        }

        public void MoveCard(int cardId, CardLocation targetLocation, MoveCardReason reason)
        {
            this.gameContext = gameContext.MoveCard(gameContext.State.GetCard<GameCard>(cardId), targetLocation, reason);
        }

        public void Break(int cardId)
        {
            this.gameContext = gameContext.Break(new List<GameCard> { gameContext.State.GetCard<GameCard>(cardId) });
        }

        public void Grant(int cardId, string property, BuffTiming timing)
        {
            // For Continuous timing, no SetCardsAction is queued here; ResolveContinuousEffects
            // queues one for each card target after activation.
            gameContext = gameContext.AddCardProperty(CardProperties.Get(cardId, property, false, timing, source));
            if (timing == BuffTiming.Continuous) return;
            gameContext = gameContext.AddAction(new SetCardsAction(new CardData[] { gameContext.GetCardData(cardId) }));
        }

        public IEnumerable<int> PutTokenIntoPlay(int playerId, int count, string tokenType)
        {
            List<GameCard> tokenList = new List<GameCard>();
            for (var i = 0; i < count; i++)
            {
                // The type name is lowercased and given the suffix "_token"; for example, "Wolf"
                // becomes "wolf_token".
                var cardName = string.Format("{0}_token", tokenType.ToLowerInvariant());

                GameCard card;

                // Each token is loaded for playerId into CardLocation.Null, and the state returned
                // by LoadCard replaces the current one on every iteration.
                gameContext = gameContext.WithState(new CardRepository(gameContext.State.Config.XmlLoader)
                    .LoadCard(cardName, playerId, CardLocation.Null, gameContext.State, out card));

                // The cast requires the loaded token to be a Champion; otherwise it throws
                // InvalidCastException.
                card = ((Champion) card).SetPosition(CardPosition.Prepared);

                tokenList.Add(card);
            }
            // All tokens move to InPlay in one MoveCards call with MoveCardReason.AddToken; when
            // count is 0, the list is empty.
            this.gameContext = gameContext.MoveCards(tokenList, CardLocation.InPlay, MoveCardReason.AddToken);

            return tokenList.Select(c => c.Id);

        }

        public void QueueBanishEffect(int playerId, string targetSelector, EffectQueueEnum queue, bool excludeUntargetable, bool pretargeted)
        {
            var effect = new BanishTargetEffect() {MinTargets = 1, MaxTargets = 1};
            WrapIntoSelector(playerId, effect, queue, targetSelector, pretargeted, excludeUntargetable, false);
        }

        public void QueueMoveCardEffect(int playerId, CardLocation targetLocation, MoveCardReason reason, bool bottom, string text, string targetSelector, EffectQueueEnum queue, bool excludeUntargetable, bool pretargeted)
        {
            //note that min and max target must be 1
            var mce = new MoveCardEffect() { MinTargets = 1, MaxTargets = 1, Bottom = bottom, Loc = targetLocation, Reason = reason, Text = text};
            WrapIntoSelector(playerId, mce, queue, targetSelector, pretargeted, excludeUntargetable, false);
        }

        /// <summary>
        /// Here pretargeted comes before excludeUntargetable, unlike in the other Queue methods,
        /// and the selector is parsed as a player selector.
        /// </summary>
        public void QueueDrawCardEffect(int playerId, string targetSelector, EffectQueueEnum queue, int cardsCount, bool pretargeted, bool excludeUntargetable)
        {
            //note that the initiative target type is not needed, so the target must be the player himself (trigger-self)
            var targetSelf = new DrawCardsEffect() { CardsToDraw = cardsCount };
            WrapIntoSelector(playerId, targetSelf, queue, targetSelector, pretargeted, excludeUntargetable, true);
        }

        /// <summary>
        /// When pretargeted is true, the effect becomes the FinalEffect of a SelectorEffect held in
        /// a plain EffectContext. Otherwise the parsed selector is set on the passed effect itself,
        /// which changes that object, and a TargetedEffectContext is used.
        /// </summary>
        private void WrapIntoSelector(int playerId, TargetedEffect effect, EffectQueueEnum queue, string targetSelector, bool pretargeted, bool excludeUntargetable, bool playerSelector)
        {
            EffectContext ctx;
            if (pretargeted)
            {
                //this is used for effects that happens or to nothing(treat them as effects with no targets) OR at a future target (hypnotic fog)
                var selector = new SelectorEffect()
                {
                    FinalEffect = effect,
                    TargetSelector = playerSelector
                        ? CardRepository.ParsePlayerTargetSelector(targetSelector, excludeUntargetable)
                        : CardRepository.ParseCardsTargetSelector(targetSelector, excludeUntargetable)
                };


                ctx = new EffectContext(playerId, selector, source, queue, gameContext.State);
            }
            else
            {
                effect.TargetSelector = playerSelector
                        ? CardRepository.ParsePlayerTargetSelector(targetSelector, excludeUntargetable)
                        : CardRepository.ParseCardsTargetSelector(targetSelector, excludeUntargetable);

                ctx = new TargetedEffectContext(playerId, effect, source, queue, gameContext.State);
            }

            // As in EffectsExtension.AddEffect, the id is assigned through NextEffectId before the
            // context is added.
            gameContext = gameContext.WithState(s => s.NextEffectId(out ctx.Id));
            this.gameContext = gameContext.AddEffect(ctx);
        }

    }
}
