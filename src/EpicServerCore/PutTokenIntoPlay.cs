/*
 * Creates Count token cards of TokenType for the target player. Each token is loaded from the card
 * repository under a derived id and given the configured Position. All tokens are then moved into
 * play in one MoveCards call with the AddToken reason. Count is either a literal integer or a card
 * selector expression, in which case the number of matching cards is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualenia.Xml;

namespace EpicServerCore
{
    [Serializable]
    public class PutTokenIntoPlay : TargetedEffect
    {
        public PutTokenIntoPlay()
        {
        }

        public PutTokenIntoPlay(PutTokenIntoPlay src) : base(src)
        {
            TokenType = src.TokenType;
            Count = src.Count;
            Position = src.Position;
        }

        [FromXml(PropertyName = "TokenType")]
        public string TokenType { get; set; }

        /// <summary>
        /// A string, so it can hold a selector expression as well as a number such as "1" or "3".
        /// </summary>
        [FromXml(PropertyName = "Count")]
        public string Count = "1";

        /// <summary>
        /// Every token created by one run gets this same position.
        /// </summary>
        [FromXml(PropertyName = "Position")]
        public CardPosition Position;

        public override GameContext ApplyPlayerEffect(GamePlayer target, GameContext gameContext, EffectContext effectCtx)
        {
            int targetPlayerId = target.PlayerId;
            List<GameCard> tokens = new List<GameCard>();
            // Evaluated once, against the state before any token is created.
            int count = GetCount(gameContext.State);

            for (int i = 0; i < count; i++)
            {
                // The id is the lower-cased type plus "_token"; for example, TokenType "Goblin"
                // gives "goblin_token".
                string cardId = string.Format("{0}_token", TokenType.ToLowerInvariant());
                GameCard token = null;
                // LoadCard returns a new state and hands back the token through out. The token is
                // owned by the target player and starts in CardLocation.Null. The state is
                // replaced on each pass, so the next load builds on it.
                gameContext = gameContext.WithState(new CardRepository(gameContext.State.Config.XmlLoader).LoadCard(cardId, targetPlayerId, CardLocation.Null, gameContext.State, out token));
                // Tokens are cast to Champion, so the loaded card must be one.
                token = ((Champion)token).SetPosition(Position);
                tokens.Add(token);
            }

            // One batched move puts all the tokens into play together.
            gameContext = gameContext.MoveCards(tokens, CardLocation.InPlay, MoveCardReason.AddToken);

            return gameContext;
        }

        private int GetCount(GameState state)
        {
            int count;

            // Example: "2" parses to 2 and creates two tokens. "0" or a negative number makes the
            // loop create none.
            if (int.TryParse(Count, out count))
            {
                return count;
            }

            // A non-numeric Count is parsed as a card selector and evaluated with a null source. A
            // selector matching three cards creates three tokens.
            TargetSelector ts = CardRepository.ParseCardsTargetSelector(Count, false);
            return ts.GetCardTargets(state, null).Count();
        }

        public override string Description
        {
            get
            {
                // TokenType must be non-null here, as it is when applying.
                return string.Format("Put a {0} token into play", TokenType.ToLowerInvariant());
            }
        }

        public override Effect Clone()
        {
            return new PutTokenIntoPlay(this);
        }
    }
}
