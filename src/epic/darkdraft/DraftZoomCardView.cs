/*
 * Full-screen zoom on a draft card, offered as an input mode. The list form clones every given
 * card under cardsParent by object name, starts the swipe manager on the clone matching the card's
 * id, and updates the large image as the player swipes; its close action destroys the clones. The
 * single form shows one card, limits swiping to that card and makes no clones.
 */
using System;
using System.Linq;

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using qualenia.cardsystem;

namespace epic.darkdraft {
    public class DraftZoomCardView : MonoBehaviour {
        [SerializeField]
        private InputModeBehaviour inputModes;
        [SerializeField]
        private RawImage cardSprite;
        [SerializeField]
        private Button[] exitButtons;
        [SerializeField]
        private CardSwipeManager swipeManager;
        [SerializeField]
        private DraftViewCard cardFab;
        [SerializeField]
        private Transform cardsParent;

        public IQualeniaInputMode Zoom(DraftViewCard card, List<GameObject> cards) {
            return InputModes.Create(
                "Zoom",
                () => {
                    // Make this input modality the top when we show the image, change if we exit or finish
                    for (int i = 0; i < exitButtons.Length; i++) {
                        FlexEvents.SetAction(exitButtons[i].onClick, () => { inputModes.Pop(); });
                    }

                    // Clone ids come from the source object names, so each source must be named by
                    // its card id, as SetCardId does.
                    var fabs = cards.Select(c => CreateCard(c.name)).ToList();
                    // The swipe manager starts with this callback, and the callback re-initialises
                    // it on the shown card without one.
                    Action<GameObject> showCardAction = g => {
                        cardSprite.texture = ArtResources.Instance.GetCardFace(g.GetComponent<DraftViewCard>().CardId);
                        swipeManager.Init(g, fabs, null);
                    };

                    // Find returns null when no clone has the card's id, so the card must be among
                    // cards.
                    var starting = fabs.Find(c => c.name == card.CardId);
                    swipeManager.Init(starting, fabs, showCardAction);
                    showCardAction(starting);
                },
                new[] { gameObject },
                Close
            );
        }

        public IQualeniaInputMode Zoom(DraftViewCard card) {
            return InputModes.Create(
                "Zoom",
                () => {
                    cardSprite.texture = ArtResources.Instance.GetCardFace(card.CardId);
                    // Make this input modality the top when we show the image, change if we exit or finish

                    for (int i = 0; i < exitButtons.Length; i++) {
                        FlexEvents.SetAction(exitButtons[i].onClick, () => { inputModes.Pop(); });
                    }

                    swipeManager.Init(card.gameObject, new List<GameObject> { card.gameObject }, null);
                },
                new[] { gameObject }
            );
        }

        /// <summary>
        /// Destroys every child of cardsParent, including the clones made by the list form.
        /// </summary>
        void Close() {
            foreach(Transform child in cardsParent) {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// SetCardId gives the clone the card's id as its name and sets its face texture.
        /// </summary>
        private GameObject CreateCard(string cardid) {
            var fab = Instantiate(cardFab.gameObject, cardsParent).GetComponent<DraftViewCard>();
            fab.SetCardId(cardid);
            return fab.gameObject;
        }
    }
}
