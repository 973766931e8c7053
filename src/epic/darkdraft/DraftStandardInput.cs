/*
 * Card-selection input mode for one draft pick. Each instance holds a fixed selection, and
 * clicking a card builds a new instance with that card toggled and swaps it onto the top of the
 * view's input-mode stack, whose activation runs Activate to redraw glows, the submit button and
 * the timer. The chosen cards reach onSelect in one of two ways: through the submit button once
 * exactly maxSelect are chosen, or through the timer's zero callback, which fills the gap at
 * random.
 */
using qualenia.cardsystem;
using System.Linq;

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using qualenia.cardsystem;
using System;

namespace epic.darkdraft {
    class DraftStandardInput {

        private DraftStandardInputView view;
        private int maxSelect;
        private DraftViewCard[] selected;
        private Action<DraftViewCard[]> onSelect;

        public DraftStandardInput(DraftStandardInputView view, int maxSelect, DraftViewCard[] selected, Action<DraftViewCard[]> onSelect) {
            this.view = view;
            this.maxSelect = maxSelect;
            this.selected = selected;
            this.onSelect = onSelect;
        }

        /// <summary>
        /// sel is only evaluated when the card is clicked, and the new instance copies it into its
        /// own array, so the current selection array is left as it is. The second click handler and
        /// the help action both push a zoom over all of the player's cards, opening at this one.
        /// </summary>
        private void SetupCard(DraftViewCard card, IEnumerable<DraftViewCard> sel, GameObject glow) {
            card.Setup(
                    FlexEvents.Clicks(
                        o => {
                            var dsi = new DraftStandardInput(view, maxSelect, sel.ToArray(), onSelect);
                            view.inputModes.ReplaceTop(dsi.GetInputMode());
                        },
                        o => {
                            view.inputModes.Push(view.zoomView.Zoom(card, view.cardController.PlayerCards.Select(c => c.gameObject).ToList()));
                        }),
                    glow,
                    () => {
                        view.inputModes.Push(view.zoomView.Zoom(card, view.cardController.PlayerCards.Select(c => c.gameObject).ToList()));
                    });
        }

        private void Activate() {
            foreach (var card in view.cardController.PlayerCards) {
                DraftViewCard[] newCard = new[] { card };
                var glow = selected.Contains(card) ? view.selectedGlow : null;
                // With a single pick, clicking the selected card empties the selection, and
                // clicking any other card replaces it, since selected.Except(selected) is always
                // empty and only the new card remains.
                if (maxSelect == 1) {
                    SetupCard(card, selected.Contains(card) ? selected.Except(newCard) : selected.Except(selected).Concat(newCard), glow);
                }
                else {
                    // With several picks, clicking a selected card removes it and clicking an
                    // unselected one adds it, unless the selection is already full; then nothing
                    // changes. For example, with maxSelect 2 and two cards chosen, the same two
                    // are kept.
                    SetupCard(card, selected.Contains(card) ? selected.Except(newCard) : selected.Length == maxSelect ? selected : selected.Concat(newCard), glow);
                }
            }

            // Submit is enabled only at exactly maxSelect cards, and its action leaves this mode
            // before handing over the selection.
            if (selected.Length == maxSelect) { // We're ready to go
                view.submitButton.interactable = true;
                FlexEvents.SetAction(view.submitButton.onClick, () => {
                    view.inputModes.Pop();
                    onSelect(selected);
                });
            }
            else {
                view.submitButton.interactable = false;
            }

            // When 100 seconds or more remain, the timer display is hidden and no zero callback is
            // set here. Otherwise, on expiry the unselected cards are shuffled, with the new order
            // arriving through the callback that overwrites cards, and enough are taken to reach
            // maxSelect. With maxSelect 2 and one card chosen, one random card is added.
            if (view.timer.GetTimeLeft(Time.time) >= 100 ) {
                view.timerView.SetActive(false);
            }
            else {
                view.timer.SetOnZero(() => {
                    view.inputModes.Pop();
                    var cards = view.cardController.PlayerCards.Except(selected).ToList();
                    new ImmutableRandom().Shuffle(cards, c => cards = c.ToList());
                    onSelect(selected.Concat(cards.Take(maxSelect - selected.Length)).ToArray());
                });
            }
        }

        /// <summary>
        /// The final animation action clears the timer callback that Activate may have set.
        /// </summary>
        public IQualeniaInputMode GetInputMode() {
            return InputModes.Create(
                "StandardInput",
                Activate,
                new[] { view.gameObject, view.standardUiInputs, view.baseUiElements }, //Game Board should still show
                null,
                null,
                Animations.Action(() =>{
                    view.timer.SetOnZero(null);
                }));
        }
    }
}
