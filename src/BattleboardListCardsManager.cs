/*
 * Opens a popup grid that lists the cards of another scroller, such as a discard pile or a deck,
 * and closes it again. ShowCards copies the source scroller's elements into gridScroller, can
 * insert a spacer column, pads the last row with spacers, and titles the popup from the source
 * scroller's name. The actual showing is queued on the card system's animation queue while board
 * input is paused. Close is queued as well; it refreshes the source scroller with zero scroll
 * time, empties the grid and hides both objects.
 */
using System.Collections.Generic;
using com.belvaro;
using UnityEngine;

public class BattleboardListCardsManager : MonoBehaviour {
    public CardsListPopup cardsListPopup;
    public GameObject emptyGameObject;

    /// <summary>
    /// Set once ShowCards gets past its popup check; cleared only when the queued close step runs.
    /// </summary>
    private bool _opened;

    public QualeniaBaseScroller gridScroller;

    /// <summary>
    /// Scroller whose cards are on display; Close refreshes it and then releases it.
    /// </summary>
    private QualeniaBaseScroller _listedScroller;

    public bool IsOpened {
        get {
            return _opened;
        }
    }

    public void ShowCards(QualeniaBaseScroller fromScroller, int emptyObjectPosition = 0) {
        // Opening while a list is already open first queues a close of the current list.
        if (_opened) {
            Close();
        }

        QualeniaLogger.Log("[ShowCards] fromScroller = " + fromScroller.name);

        _listedScroller = fromScroller;

        // The cast assumes gridScroller is a GridScroller and throws if it is not.
        var gridWidth = ((GridScroller)gridScroller).gridWidth;

        if (emptyObjectPosition == 0) {
            gridScroller.elements = new List<GameObject>(_listedScroller.elements);
        }
        else {
            // counter tracks the column of the next slot, and a spacer fills that slot whenever
            // counter reaches emptyObjectPosition - 1. With gridWidth 4, position 2 and cards a–e,
            // the grid becomes a, spacer, b, c / d, spacer, e, so column 2 is blank in every row.
            var counter = 0;
            gridScroller.elements = new List<GameObject>();
            foreach (var go in _listedScroller.elements) {
                if (counter == emptyObjectPosition - 1) {
                    gridScroller.elements.Add(emptyGameObject);
                    // The modulo wraps the column when the spacer took the last slot of a row.
                    counter = (counter + 1) % gridWidth;
                }

                gridScroller.elements.Add(go);
                counter++;

                if (counter == gridWidth) {
                    counter = 0;
                }
            }
        }

        gridScroller.reparent = false;
        // Adds spacers until the last row is full, plus one more that starts a new row. With width
        // 4 and 7 elements, lastEl is 3 and 2 spacers are added, giving 9. With 8 elements, lastEl
        // becomes 4 and one spacer is added, also giving 9. No padding happens when no spacer
        // object is set.
        var lastEl = gridScroller.elements.Count % gridWidth;
        if (emptyGameObject != null) {
            if (lastEl == 0) {
                lastEl = gridWidth;
            }

            for (var i = 0; i < gridWidth - lastEl + 1; i++) {
                gridScroller.elements.Add(emptyGameObject);
            }
        }
        
        QualeniaLogger.Log("[ShowCards] gridScroller.elements = " + gridScroller.elements.Count);

        // Without a popup the grid is filled but nothing is shown, and _opened stays false.
        if (cardsListPopup == null) {
            return;
        }

        _opened = true;

        // Known scroller names get a readable title; any other name is used as the title as it
        // stands.
        switch (fromScroller.name) {
            case "Player.Discard":
            case "Player.DiscardCopy":
                cardsListPopup.title.text = "Your Discard Pile";
                break;
            case "Opp.DiscardCopy":
            case "Opp.Discard":
                cardsListPopup.title.text = "Opponent's Discard Pile";
                break;
            case "Player.DeckScroller":
            case "Player.Deck":
                cardsListPopup.title.text = "Your Deck";
                break;
            case "Player.AllBurned":
                cardsListPopup.title.text = "Burned cards";
                break;
            case "Player.AllPassed":
                cardsListPopup.title.text = "Passed cards";
                break;
            default:
                cardsListPopup.title.text = fromScroller.name;
                break;
        }
        
        var cardSystem = Battleboard.Instance.cardSystem;
        // Input is switched off at once. It comes back only after the queued show has switched the
        // UI, waited 0.1 seconds and hidden the small panels.
        if (cardSystem != null) {
            if (BattleboardUIController.Instance != null) {
                BattleboardUIController.Instance.InputStatus = false;
            }
            cardSystem.animController.Add(new DelegateAnim(() => {
                gameObject.SetActive(true);
                gridScroller.gameObject.SetActive(true);

                gridScroller.Refresh();
                cardsListPopup.ShowInstantly();

                if (BattleboardUIController.Instance != null) {
                    BattleboardUIController.Instance.SwitchUIStatus(false);
                    cardSystem.animController.Add(QualeniaWaitAnim.Delay(0.1f));
                    cardSystem.animController.Add(new DelegateAnim(() => {
                            BattleboardUIController.Instance.HideSmallPanels();
                            BattleboardUIController.Instance.InputStatus = true;
                    }));
                }
            }));
        }
        else {
            // Without a card system nothing can be shown, so this throws ArgumentNullException;
            // _opened has already been set to true by this point.
            throw new System.ArgumentNullException("cardSystem", "QualeniaCardSystem is not found in ListCardsManager");
        }

        if (cardsListPopup.topButton != null && cardsListPopup.bottomButton != null) {
            // Listeners are cleared first so repeated opens do not stack scroll handlers. The top
            // button scrolls by -1 and the bottom button by +1.
            cardsListPopup.topButton.onClick.RemoveAllListeners();
            cardsListPopup.bottomButton.onClick.RemoveAllListeners();

            cardsListPopup.topButton.onClick.AddListener(() => { ((GridScroller)gridScroller).SafeScrollBy(-1); });
            cardsListPopup.bottomButton.onClick.AddListener(() => { ((GridScroller)gridScroller).SafeScrollBy(1); });
        }

        if (Battleboard.Instance != null) {
            Battleboard.Instance.cameraManager.ResetToDefault();
        }
    }

    /// <summary>
    /// Disabling the object also queues a close, hides the popup at once and resets the camera.
    /// </summary>
    private void OnDisable() {
        Close();
        cardsListPopup.HideInstantly();
        if (Battleboard.Instance != null) {
            Battleboard.Instance.cameraManager.ResetToDefault();
        }
    }

    public void Close() {
        // The card system comes from the battle board when there is one, otherwise from the draft
        // view.
        QualeniaCardSystem cardSystem = null;
        if (Battleboard.Instance != null) {
            cardSystem = Battleboard.Instance.cardSystem;
        }

        else if (DarkDraftViewController.Instance != null) {
            cardSystem = DarkDraftViewController.Instance.cardSystem;
        }

        cardSystem.animController.Add(() => {
            QualeniaLogger.Log("Close ListCards Panel");

            // While board input is off, for example while a ShowCards show is still pending, this
            // step does nothing and the list stays open.
            if (BattleboardUIController.Instance != null && BattleboardUIController.Instance.InputStatus == false) {
                return;
            }

            _opened = false;

            if (_listedScroller != null) {
                // scrollTime is set to zero around Refresh and then restored, so only this refresh
                // runs with zero scroll time.
                var scrollTime = _listedScroller.scrollTime;
                _listedScroller.scrollTime = 0;
                _listedScroller.Refresh();
                _listedScroller.scrollTime = scrollTime;

                _listedScroller = null;
            }

            gridScroller.elements = new List<GameObject>();

            if (BattleboardUIController.Instance != null) {
                BattleboardUIController.Instance.SwitchUIStatus(true);
            }

            gameObject.SetActive(false);
            gridScroller.gameObject.SetActive(false);
        });
    }
}
