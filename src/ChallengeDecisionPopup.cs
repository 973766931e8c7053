/*
 * Displays an incoming challenge. Show activates the panel, keeps the accept and decline
 * callbacks, and fills in the sender line, a game-type label and a matching preview sprite. Each
 * button handler runs its stored callback first and then hides the panel, so Show must have been
 * called before any click.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChallengeDecisionPopup : MonoBehaviour {

    private Action _acceptAction;
    private Action _declineAction;

    [SerializeField] private Image previewImg;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI typeText;

    [Header("Sprites")]
    [SerializeField] private Sprite beginnerSprite;
    [SerializeField] private Sprite random30Sprite;
    [SerializeField] private Sprite draftPortionSprite;
    [SerializeField] private Sprite constructedSprite;

    /// <summary>
    /// The sender name is prefixed with "From ", e.g. "From Alex".
    /// </summary>
    public void Show(Action acceptAction, Action declineAction, OnlineGameType type, string senderName) {

        gameObject.SetActive(true);

        _acceptAction = acceptAction;
        _declineAction = declineAction;

        nameText.text = "From " + senderName;

        // Only four game types are mapped here. Any other value leaves the type text and preview
        // image exactly as the previous Show left them.
        switch (type) {
            case OnlineGameType.Beginner:
                typeText.text = "BEGINNER";
                previewImg.sprite = beginnerSprite;
                break;
            case OnlineGameType.Constructed:
                typeText.text = "CONSTRUCTED";
                previewImg.sprite = constructedSprite;
                break;
            case OnlineGameType.DarkDraft:
                typeText.text = "DARK DRAFT";
                previewImg.sprite = draftPortionSprite;
                break;
            case OnlineGameType.Random30:
                typeText.text = "RANDOM 30";
                previewImg.sprite = random30Sprite;
                break;
        }

    }

    private void Close() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The callback runs while the popup is still active, and Close follows afterwards.
    /// </summary>
    public void AcceptClick() {
        _acceptAction();
        Close();
    }

    public void DeclineClick() {
        _declineAction();
        Close();
    }

}
