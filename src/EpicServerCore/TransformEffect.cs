/*
 * Replaces each target with a token of TokenType. For every target it loads a token for the
 * target's controller and sets it Prepared. After the loop, the originals are moved to the Deck
 * with the Banish reason, grouped by owner. Then the tokens are moved into play, grouped by
 * controller. The originals are therefore gone before any token arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualenia.Xml;

namespace EpicServerCore
{
    [Serializable]
    public class TransformEffect : TargetedEffect
    {
        public TransformEffect()
        {
        }

        public TransformEffect(TransformEffect src) : base(src)
        {
            TokenType = src.TokenType;
        }

        [FromXml(PropertyName = "TokenType")]
        public string TokenType { get; set; }

        public override GameContext ApplyCardEffect(IEnumerable<GameCard> targets, GameContext context, EffectContext effectCtx)
        {
            // Keyed by owner id, so each owner's originals are banished in one call.
            List<KeyValuePair<int, GameCard>> cardsToRemove = new List<KeyValuePair<int, GameCard>>();
            // Keyed by the controller at transform time, which can differ from the owner. The
            // token goes to the controller.
            List<KeyValuePair<int, GameCard>> tokensAddingOrder = new List<KeyValuePair<int, GameCard>>();

            foreach (GameCard target in targets)
            {
                context.Logger.Log("Transforming {0} to {1}", target.Name, TokenType);
                cardsToRemove.Add(new KeyValuePair<int, GameCard>(target.OwnerId, target));

                string cardId = string.Format("{0}_token", TokenType.ToLowerInvariant());
                GameCard token = null;
                // The token is created in CardLocation.Null and is only put into play after the
                // loop.
                context = context.WithState(new CardRepository(context.State.Config.XmlLoader).LoadCard(cardId, target.ControllerId(context.State), CardLocation.Null, context.State, out token));

                // Tokens always enter Prepared, whatever position the original had.
                token = ((Champion)token).SetPosition(CardPosition.Prepared);
                tokensAddingOrder.Add(new KeyValuePair<int, GameCard>(target.ControllerId(context.State), token));
            }

            // ToLookup keeps the order in which keys were first seen. Example: targets A (owner
            // 1), B (owner 2) and C (owner 1) give one move of [A, C], then one of [B].
            foreach(var playerCards in cardsToRemove.ToLookup(kvp => kvp.Key, kvp => kvp.Value))
            {
                context = context.MoveCards(playerCards.ToList(), CardLocation.Deck,  MoveCardReason.Banish, true);
            }

            // A second grouping, by controller, moves all of each player's tokens into play in one
            // call.
            foreach (var playerTokens in tokensAddingOrder.ToLookup(kvp => kvp.Key, kvp => kvp.Value))
            {
                context = context.MoveCards(playerTokens.ToList(), CardLocation.InPlay, MoveCardReason.AddToken);
            }

            return context;
        }

        public override string Description
        {
            get
            {
                // Uses Text when it is set; otherwise it builds the text from TokenType, which
                // must then be non-null.
                return string.IsNullOrEmpty(Text) ? string.Format("Transform target champion into a {0} token.", TokenType.ToLowerInvariant()) : Text;
            }
        }

        public override Effect Clone()
        {
            return new TransformEffect(this);
        }
    }
}
