/*
 * Drives the card-movement animations of a two-player draft table laid out as six scrollers: own
 * and opposing hand and deck, a pass pile and a burn pile. Animate picks an animation by the
 * move's type. The receive cases deal new cards into the hands. The send cases go through
 * SelectPass, which turns the chosen cards into a deck while the rest of the hand slides to
 * another pile. CreateDecks seeds both decks, and NullInput gives an input mode that clears card
 * handlers.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using qualenia.cardsystem;
using epicgameserver.Models;

namespace epic.darkdraft
{
    public class DraftCardController : MonoBehaviour
    {
        [SerializeField] QualeniaBaseScroller myHand;
        [SerializeField] QualeniaBaseScroller myDeck;
        [SerializeField] QualeniaBaseScroller oppHand;
        [SerializeField] QualeniaBaseScroller oppDeck;
        [SerializeField] QualeniaBaseScroller passScroller;
        [SerializeField] QualeniaBaseScroller burnScroller;

        [SerializeField] DraftViewCard cardFab;

        /// <summary>
        /// Duration of the hand refreshes in the receive animations; SelectPass uses its own
        /// literal 0.5 and 0.25 seconds.
        /// </summary>
        float BaseAnimationTime { get { return 0.5f; } } 

        public IEnumerable<DraftViewCard> PlayerCards { get { return myHand.elements.Select(e => e.GetComponent<DraftViewCard>()); } }
        /// <summary>
        /// Cards in both hands, both decks and the pass pile; the burn pile is left out, so
        /// NullInput does not reset its cards.
        /// </summary>
        public IEnumerable<DraftViewCard> AllCards
        {
            get
            {
                var elements = myHand.elements.Concat(oppHand.elements).Concat(myDeck.elements).Concat(oppDeck.elements).Concat(passScroller.elements);
                return elements.Select(e => e.GetComponent<DraftViewCard>());
            }
        }

        /// <summary>
        /// The returned mode's setup step gives every card in AllCards empty event handlers, and
        /// toActivate is handed on to InputModes.Create.
        /// </summary>
        public IQualeniaInputMode NullInput(GameObject[] toActivate)
        { 
            return InputModes.Create("NullInput",
                () =>
                {
                    foreach (var obj in AllCards)
                    {
                        obj.Setup(FlexEvents.Empty(), null, null);
                    }
                },
                toActivate);
        }
 
        public void CreateDecks(int count)
        {
            // Each deck gets count cards built with the "kong" id; with count 0 both decks are
            // initialized empty.
            myDeck.InitializeElements(Enumerable.Range(0, count).Select(c => CreateCard("kong").gameObject));
            oppDeck.InitializeElements(Enumerable.Range(0, count).Select(c => CreateCard("kong").gameObject));
        }

        /// <summary>
        /// Receiving five: if the opposing hand still holds cards, two random ones first go to its
        /// deck and the rest to the burn pile. Then both hands refill in parallel, own hand with
        /// the received ids and the opposing hand with five "kong" cards.
        /// </summary>
        private IQualeniaAnim AnimateReceive5(DarkDraftMoveData move)
        {
            return Animations.Defer(() => {
                // Built inside the lambda given to Defer, so the hand contents are read when Defer
                // runs it rather than when Animate is called.
                IQualeniaAnim selOpp = (oppHand.elements.Count > 0)
                    ? SelectPass(oppHand, oppDeck, burnScroller, RandomSelect(oppHand.elements, 2))
                    : Animations.Empty;

                var mainCards = move.Cards.Select(c => CreateCard(c).gameObject).ToArray();
                var refMine = myHand.Refresh(BaseAnimationTime, mainCards);

                var oppCards = Enumerable.Range(1, 5).Select(i => CreateCard("kong").gameObject).ToArray();
                var refOpp = oppHand.Refresh(BaseAnimationTime, oppCards); 

                return Animations.Sequential(
                    selOpp,
                    Animations.Parallel(refMine, refOpp)
                );
            });
        }

        /// <summary>
        /// Receiving four: one random opposing card goes to the opposing deck, and the others are
        /// relabelled with the received ids and moved into own hand. Meanwhile the cards in the
        /// pass pile refill the opposing hand, all in parallel.
        /// </summary>
        private IQualeniaAnim AnimateReceive4(DarkDraftMoveData move)
        {
            return Animations.Defer(() => {
                var sel = new[] { oppHand.elements[UnityEngine.Random.Range(0, oppHand.elements.Count)] };
                var remainder = oppHand.elements.Except(sel).ToArray();
                // move.Cards may hold at most one fewer id than the opposing hand has cards, or
                // remainder[i] runs out of range; e.g. a hand of 5 leaves 4 slots.
                for (int i = 0; i < move.Cards.Length; i++)
                {
                    remainder[i].GetComponent<DraftViewCard>().SetCardId(move.Cards[i]);
                }

                var selAnim = SelectPass(oppHand, oppDeck, myHand, sel);
                var refOpp = oppHand.Refresh(BaseAnimationTime, passScroller.elements.ToArray());
                return Animations.Parallel(
                    selAnim,
                    refOpp
                    
                );
            });
        }

        /// <summary>
        /// The end move plays nothing, and any move type not matched here throws ArgumentException.
        /// </summary>
        public IQualeniaAnim Animate(DarkDraftMoveData move)
        {
            Debug.Log(string.Format("Animate {0} {1}", move.MoveType.ToString(), string.Join(",", move.Cards)));
            if (DarkDraftLogic.IsRecieve5(move))
            {
                return AnimateReceive5(move);
            }
            else if (DarkDraftLogic.IsRecieve4(move))
            {
                return AnimateReceive4(move);
            }

            else if (DarkDraftLogic.IsSend1(move))
            {
                // Send1 keeps the named cards in own deck and moves the rest of the hand to the
                // pass pile; Send2 below does the same but sends the rest to the burn pile.
                return Animations.Defer(() =>
                {
                    return SelectPass(myHand, myDeck, passScroller, FindDraftCard(myHand.elements, move.Cards));
                });
            }
            else if (DarkDraftLogic.IsSend2(move))
            {
                return Animations.Defer(() =>
                {
                    return SelectPass(myHand, myDeck, burnScroller, FindDraftCard(myHand.elements, move.Cards));
                });
            }
            else if (DarkDraftLogic.IsEndMove(move))
            {
                return Animations.Empty;
            }
            else
            {
                throw new ArgumentException("Unhandled animation");
            }
        }

        /// <summary>
        /// Takes the first count objects of a shuffled order; temp is set only if Shuffle calls the
        /// callback before returning, otherwise null is returned. A list shorter than count yields
        /// all of it.
        /// </summary>
        static List<GameObject> RandomSelect(List<GameObject> objs, int count)
        {
            List<GameObject> temp = null;
            new ImmutableRandom().Shuffle(objs, t =>
            {
                temp = t.Take(count).ToList();
            });
            return temp;
        }

        static IEnumerable<GameObject> FindDraftCard(IEnumerable<GameObject> objs, IEnumerable<string> cards)
        {
            // Matches by CardId, so every hand card sharing a listed id is selected, not just one
            // per id.
            return objs.Where(o => cards.Contains(o.GetComponent<DraftViewCard>().CardId));
        }

        /// <summary>
        /// sel goes to deckScroller and every other hand card to selectScroller. The chosen cards
        /// first turn toward deck slot 0 over 0.25 s and then the deck refresh runs, while the 0.5
        /// s refresh of selectScroller runs alongside.
        /// </summary>
        static IQualeniaAnim SelectPass(QualeniaBaseScroller handScroller, QualeniaBaseScroller deckScroller, QualeniaBaseScroller selectScroller, IEnumerable<GameObject> sel)
        {
            // Materialized once so the Except below and the deck refresh see the same set even
            // when sel is a lazy query over the hand.
            var deckCards = sel.ToArray();

            var seqSelDeck = Animations.Defer(() =>
            {
                return deckScroller.Refresh(0.5f, deckCards);
            });
            var refSelect = selectScroller.Refresh(0.5f, handScroller.elements.Except(deckCards).ToArray());
            var selList = sel.ToList();
            var refRot = Animations.Animate(0.25f, (t) =>
            {
                selList.ForEach((c) =>
                {
                    // Lerps from the card's current rotation on each call, so the steps compound
                    // toward the target instead of following a fixed start-to-end path.
                    c.transform.localRotation = Quaternion.Lerp(c.transform.localRotation, deckScroller.GetLoc(0).rotation, t / 2);
                });
            });
            return Animations.Parallel(Animations.Sequential(refRot, seqSelDeck), refSelect);
        }

        private DraftViewCard CreateCard(string cardid)
        {
            // The new card is parented to this controller's transform and labelled with cardid.
            var card = Instantiate(cardFab.gameObject, transform).GetComponent<DraftViewCard>();
            card.SetCardId(cardid);

            return card;
        }
    }
}
