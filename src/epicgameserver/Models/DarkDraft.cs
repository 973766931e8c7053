/*
 * Runs a two-player blind draft over a shared card pool as pure state transitions. Start shuffles
 * the pool and deals five cards to each player. In each round, a player keeps one of five received
 * cards and passes the other four to the opponent. The player then keeps two of the four received
 * and burns the other two. NextRound validates both moves with CheckMove and builds the next
 * DarkDraftGameState, either dealing again or ending the draft with empty receive moves.
 * DarkDraftPlayer is immutable, and every change returns a new instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json;
using qualenia.Functional;

namespace epicgameserver.Models
{
    //// this is inside game state
    public class DarkDraftPlayer
    {
        public DarkDraftPlayer()
        {
            Deck = ImmutableList<string>.Empty;
            PassedCards = ImmutableList<string>.Empty;
            BurnedCards = ImmutableList<string>.Empty;
            LastReceiveMove = null;
        }

        /// <summary>
        /// JsonProperty lets the serializer fill these through their private setters when a saved
        /// state is loaded.
        /// </summary>
        [JsonProperty]
        public ImmutableList<string> Deck { get; private set; }
        [JsonProperty]
        public ImmutableList<string> PassedCards { get; private set; }
        [JsonProperty]
        public ImmutableList<string> BurnedCards { get; private set; }
        [JsonProperty]
        public DarkDraftMoveData LastReceiveMove { get; private set; }

        /// <summary>
        /// Appends to each list and carries LastReceiveMove over unchanged; the caller decides
        /// which cards go to which list.
        /// </summary>
        public DarkDraftPlayer SelectPassBurn(IEnumerable<string> sel, IEnumerable<string> pass, IEnumerable<string> burn)
        {
            return new DarkDraftPlayer
            {
                Deck = Deck.AddRange(sel),
                PassedCards = PassedCards.AddRange(pass),
                BurnedCards = BurnedCards.AddRange(burn),                
                LastReceiveMove = LastReceiveMove
            };
        }

        public DarkDraftPlayer SetLastReceiveMove(IEnumerable<string> cards)
        {
            return new DarkDraftPlayer
            {
                Deck = Deck,
                PassedCards = PassedCards,
                BurnedCards = BurnedCards,
                LastReceiveMove = new DarkDraftMoveData(DarkDraftMoveType.receive, cards.ToArray())
            };
        }
    }

    public class DarkDraftMoveData
    {
        public DarkDraftMoveData()
        {
        }

        public DarkDraftMoveData(DarkDraftMoveType moveType, string[] cards)
        {
            MoveType = moveType;
            Cards = cards;
        }

        /// <summary>
        /// MoveType is written as its enum name rather than a number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [JsonProperty(PropertyName = "MoveType")]
        public DarkDraftMoveType MoveType { get; set; }
        [JsonProperty(PropertyName = "Cards")]
        public string[] Cards { get; set; }
    }

    [Serializable]
    public class DarkDraftMoveException : Exception
    {
        public DarkDraftMoveException() { }
        public DarkDraftMoveException(string message) : base(message) { }
        public DarkDraftMoveException(string message, Exception inner) : base(message, inner) { }
    }

    public static class DarkDraftLogic
    {
        static private ImmutableList<string> EMPTY_CARDS = ImmutableList<string>.Empty;
        static DarkDraftMoveData END_DRAFT_MOVE = new DarkDraftMoveData(DarkDraftMoveType.receive, new string[] { });

        static private void Shuffle<T>(IList<T> list, Func<int, int, int> r)
        {
            // Each position i is swapped with the index that r returns for (i, Count), so the
            // resulting order depends entirely on r.
            for (int i = 0; i < list.Count; i++)
                Swap(list, i, r(i, list.Count));
        }

        static private void Swap<T>(IList<T> list, int i, int j)
        {
            var tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;        
        }
        static private ImmutableList<T> Shuffle<T>(ImmutableList<T> pool, Func<int, int, int> r)
        {
            var list = pool.ToList();
            Shuffle(list, r);
            return list.ToImmutableList();
        }
        static private DarkDraftGameState DealNewCards(this DarkDraftGameState game)
        {
            // Each player gets five cards from the front of the pool, which loses ten. A pool
            // shorter than ten deals fewer cards, and a receive of anything other than five then
            // fails CheckMove.
            var p1Cards = game.CardPool.Take(5).ToArray();
            var p2Cards = game.CardPool.Skip(5).Take(5).ToArray();

            return new DarkDraftGameState
            {
                CardPool = game.CardPool.Skip(10).ToImmutableList(),
                Player1 = game.Player1.SetLastReceiveMove(p1Cards),
                Player2 = game.Player2.SetLastReceiveMove(p2Cards)
            };
        }
        static public DarkDraftGameState Start(ImmutableList<string> inpool, Func<int, int, int> r)
        {
            var pool = Shuffle(inpool, r);
            var gameState = new DarkDraftGameState
            {
                CardPool = pool,
                Player1 = new DarkDraftPlayer(),
                Player2 = new DarkDraftPlayer()
            };
            return DealNewCards(gameState);
        }

        static public bool IsEnded(this DarkDraftGameState game)
        {
            // Only Player1 is checked; NextRound sets both players' receive moves to empty in the
            // same step.
            return game.Player1.LastReceiveMove != null && game.Player1.LastReceiveMove.Cards.Length == 0;
        }

        static public DarkDraftGameState NextRound(this DarkDraftGameState game, DarkDraftMoveData p1Send, DarkDraftMoveData p2Send)
        {
            CheckMove(p1Send, game.Player1.LastReceiveMove);
            CheckMove(p2Send, game.Player2.LastReceiveMove);

            // Except is a set difference, giving every received card that was not sent, with
            // repeated names collapsed to one entry.
            var p1Burn = game.Player1.LastReceiveMove.Cards.Except(p1Send.Cards).ToImmutableList();
            var p2Burn = game.Player2.LastReceiveMove.Cards.Except(p2Send.Cards).ToImmutableList();

            // The branch follows Player1's count: 2 finishes a round, and 1 is the five-card pick.
            if (p1Send.Cards.Length == 2)
            {
                var p1 = game.Player1.SelectPassBurn(p1Send.Cards.ToImmutableList(), EMPTY_CARDS, p1Burn);
                var p2 = game.Player2.SelectPassBurn(p2Send.Cards.ToImmutableList(), EMPTY_CARDS, p2Burn);
                // With the pool empty, the draft ends: both players get an empty receive move,
                // which IsEnded detects.
                if (game.CardPool.Count == 0)
                {
                    return new DarkDraftGameState(
                        game.CardPool,
                        p1.SetLastReceiveMove(new string[] { }),
                        p2.SetLastReceiveMove(new string[] { })
                    );
                }
                else
                    return DealNewCards(new DarkDraftGameState(game.CardPool, p1, p2));
            }
            else if (p1Send.Cards.Length == 1)
            {
                // From five received cards, the kept card goes to Deck and the other four are
                // recorded as passed and become the opponent's next receive. For example, if P1
                // keeps A of ABCDE, P2 receives BCDE.
                return new DarkDraftGameState(
                    game.CardPool,
                    game.Player1.SelectPassBurn(p1Send.Cards.ToImmutableList(), p1Burn, EMPTY_CARDS).SetLastReceiveMove(p2Burn),
                    game.Player2.SelectPassBurn(p2Send.Cards.ToImmutableList(), p2Burn, EMPTY_CARDS).SetLastReceiveMove(p1Burn)
                );
            }
            else
                throw new InvalidOperationException("invalid card count");
        }

        static public void CheckMove(DarkDraftMoveData send, DarkDraftMoveData rcv)
        {
            // check so send is a subset of rcv
            if (send.Cards.Any(c => send.Cards.Count(x => x == c) > rcv.Cards.Count(x => x == c)))
                throw new DarkDraftMoveException("Sent cards not in receive");

            // check set count Sel actual
            bool count_ok = GetSelectCardsCount(rcv.Cards.Length).Match(i => i == send.Cards.Length, () => false);
            if (count_ok == false)
                throw new DarkDraftMoveException(string.Format("Sent {0} rcv {1}", send.Cards.Length, rcv.Cards.Length));
        }

        static public Option<int> GetSelectCardsCount(int toselcount)
        {
            switch (toselcount)
            {
                case 5:
                    return Option.Some(1);
                case 4:
                    return Option.Some(2);
                default:
                    return Option<int>.None;
            }
        }

        static public int GetRound(this DarkDraftGameState gs)
        { 
            // Two cards are burned per completed round, so four burned cards means round 3.
            return gs.Player1.BurnedCards.Count / 2 + 1;
        }

        static public bool IsRecieve5(this DarkDraftMoveData move)
        {
            return move.MoveType == DarkDraftMoveType.receive && move.Cards.Length == 5;
        }

        static public bool IsRecieve4(this DarkDraftMoveData move)
        {
            return move.MoveType == DarkDraftMoveType.receive && move.Cards.Length == 4;
        }

        static public bool IsSend1(this DarkDraftMoveData move)
        {
            return move.MoveType == DarkDraftMoveType.send && move.Cards.Length == 1;
        }

        static public bool IsSend2(this DarkDraftMoveData move)
        {
            return move.MoveType == DarkDraftMoveType.send && move.Cards.Length == 2;
        }

        /// <summary>
        /// Checks only the card count, not the move type.
        /// </summary>
        static public bool IsEndMove(this DarkDraftMoveData move)
        {
            return move.Cards.Length == 0;
        }
    }
}
