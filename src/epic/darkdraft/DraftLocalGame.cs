/*
 * Runs a draft locally against a computer opponent behind the same RTNet2 type used for networked
 * play. The constructor deals a state from 100 random cards and loads the opponent's scoring data
 * from a text resource. It wires the net so each player send advances the state with the player's
 * move plus a generated opponent move, then pushes the player's next received move through the
 * subject. Polling never yields, so all received data comes from those pushes; the first is pushed
 * right after StartReceive.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using UniRx;
using UnityEngine;
using com.belvaro;
using epicgameserver.Models;
using qualenia.rtnet2;
using darkdraft.ai;

namespace epic.darkdraft
{
    public class DraftLocalGame
    {
        public RTNet2<DraftReceiveData, DarkDraftMoveData, float> Net { get; private set; }
        public DarkDraftGameState GameState { get; private set; }

        DarkDraftAI draftAI;
        public DraftLocalGame()
        {
            var rand = new QualeniaRandom();
            var deckCards = new DeckCardsRepository(new UnityXmlLoader(), string.Empty);
            var cards = deckCards.GetRandomCards(100).ToImmutableList();
            var netReceiver = new Subject<RTNetMessage<DraftReceiveData, float>>();
            var output = Resources.Load<TextAsset>("OutputDraftCardsAI").text;
            draftAI = DarkDraftAIParser.Parse(output);

            // The range callback returns min plus rand.Range(max - min).
            GameState = DarkDraftLogic.Start(cards, (min, max) => { return min + (rand.Range(max - min)); });

            Net = new RTNet2<DraftReceiveData, DarkDraftMoveData, float>((rtns, move) =>
            {
                // The opponent picks from the cards it last received, read from the state before
                // the state is replaced.
                GameState = DarkDraftLogic.NextRound(GameState, move, GenerateAiMove(draftAI, GameState, GameState.Player2.LastReceiveMove.Cards.ToImmutableList()));
                rcvMove(rtns.MoveOrder + 1, netReceiver, GameState.Player1.LastReceiveMove);
                // Each send reports 100000 as its float value, the same figure used when receiving
                // starts and in every pushed message.
                return Observable.Return(new RTNetSendReturn<float>(100000, null));
            }, (state) => { return Observable.Never<RTNetMessage<DraftReceiveData, float>>(); }, netReceiver);

            Net.StartReceive(0, 100000, null);
            rcvMove(Net.NextCoreState.MoveOrder, netReceiver, GameState.Player1.LastReceiveMove);

        }

        /// <summary>
        /// Logs the three parts of the opponent's score for a card against player 1's state: base
        /// score, summed modifier evaluations and future-draft value.
        /// </summary>
        public void DebugEvalAi(string card)
        {
            var info = DarkDraftAI.Lookup(draftAI.CardInfos, card);
            var baseScore = info.BaseScore;
            var modScore = info.Modifiers.Sum(m => draftAI.EvaluateMod(card, GameState.Player1, GameState.GetRound(), m));
            var futureScore = draftAI.EvaluateFutureDrafts(card, GameState.Player1.Deck);
            string score = (baseScore + modScore + futureScore).ToString();
            Debug.Log(string.Format("{0} base={1} mod={2} future={3}", card, baseScore, modScore, futureScore));
        }

        static void rcvMove(int moveOrder, IObserver<RTNetMessage<DraftReceiveData, float>> netReceiver, DarkDraftMoveData move)
        {
            netReceiver.OnNext(new RTNetMessage<DraftReceiveData, float>(moveOrder, 100000, new[] { new DraftReceiveData(move, "AI") }, null));
        }

        /// <summary>
        /// The opponent always sends one chosen card. When offered exactly four it picks a second
        /// from the remaining three, so a hand of 4 yields a two-card send; Remove drops only the
        /// first match.
        /// </summary>
        static DarkDraftMoveData GenerateAiMove(DarkDraftAI draftAI, DarkDraftGameState gs, ImmutableList<string> cards)
        {
            var cards2 = new List<string> { draftAI.Evaluate(cards, gs.Player2, gs.GetRound()) };
            if (cards.Count == 4)
            {
                cards2.Add(draftAI.Evaluate(cards.Remove(cards2[0]), gs.Player2, gs.GetRound()));
            }
            var md = new DarkDraftMoveData(DarkDraftMoveType.send, cards2.ToArray());
            return md;
        }
    }
}
