/*
 * Shows a queued-game panel whose decline button runs the callback given to Show and then hides
 * the panel.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class QueueItemPopup : MonoBehaviour {

    private Action _decline;

    public void Show(Action decline) {
        _decline = decline;

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Show must run first, because the callback is invoked without a null check.
    /// </summary>
    public void DeclineClick() {
        _decline();
        Close();
    }

    public void Close() {
        gameObject.SetActive(false);
    }

}
