/*
 * Show activates the panel and stores the callback, and DeckSelected passes the chosen deck id to
 * that callback before hiding the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BeginnerDeckSelectPopup : MonoBehaviour {

    private Action<int> deckSelectedAction;

    public void Show(Action<int> deckSelectedAction) {
        gameObject.SetActive(true);
        this.deckSelectedAction = deckSelectedAction;
    }

    /// <summary>
    /// Show must run first, because the stored callback is invoked without a null check.
    /// </summary>
    public void DeckSelected(int id) {
        deckSelectedAction(id);
        Close();
    }

    public void Close() {
        gameObject.SetActive(false);
    }

}
