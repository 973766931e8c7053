/*
 * Displays one tutorial step as a popup. Show copies the step's text and button label and
 * activates the popup. It then sets the anchor and size from the step, reparents through
 * anchorsReparenter and applies the position offset. The button handlers pass clicks to the
 * tutorial or battleboard controllers.
 */
using UnityEngine;
using TMPro;
using EpicTutorial;

public class TutorialStepPopup : MonoBehaviour {

    public RectTransform popupRectTransform;

    public TextMeshProUGUI description;

    public ButtonWithTextMesh button;

    public GameObject doneButtons;

    public GameObject nextButton;

    public TextMeshProUGUI debugStepNum;

    public ConditionalPopupReparenter anchorsReparenter;

    private Vector3 _basePosition;

    public void Show(TutorialStep step) {

        if (Application.isEditor) {
            // The step's object name appears as a debug label only when running in the editor.
            debugStepNum.text = step.gameObject.name;
        }

        description.text = EpicGameController.TextIconsMatcher(step.textForPopup);

        button.SetText(step.textForButton);

        // The button is hidden when the step has no button text.
        button.gameObject.SetActive(!string.IsNullOrEmpty(step.textForButton));

        gameObject.SetActive(true);

        SetPositionAnchor(step.popupPosition);
        SetSize(step.popupSize, step.popupSizeOffset);

        // The offset is applied after the anchor, pivot and reparenting, so it is measured from
        // the final anchor.
        anchorsReparenter.Reparent(step.popupPosition.ToString());
        popupRectTransform.anchoredPosition = step.popupPositionOffset;
    }

    public void ButtonClick() {
        // The step button advances to the next step, while NextButtonClick moves on to the next
        // chapter.
        TutorialController.Instance.NextStep();
    }

    public void BackButtonClick() {
        BattleboardUIController.Instance.BackClick();
    }

    public void NextButtonClick() {
        Debug.Log("[NextButtonClick] NextChapter call");
        TutorialController.Instance.NextChapter();
    }

    public void Close() {
        gameObject.SetActive(false);
    }

    private void SetPositionAnchor(PopupAnchors anchor) {
        // Except for right, each case sets anchors and pivot to the same point, so the popup sits
        // flush at that edge or corner and anchoredPosition moves it from there.
        switch (anchor) {
        case PopupAnchors.top:
            popupRectTransform.anchorMin = new Vector2(0.5f, 1);
            popupRectTransform.anchorMax = new Vector2(0.5f, 1);
            popupRectTransform.pivot     = new Vector2(0.5f, 1);
            break;
        case PopupAnchors.topRight:
            popupRectTransform.anchorMin = new Vector2(1, 1);
            popupRectTransform.anchorMax = new Vector2(1, 1);
            popupRectTransform.pivot     = new Vector2(1, 1);
            break;
        case PopupAnchors.bottom:
            popupRectTransform.anchorMin = new Vector2(0.5f, 0);
            popupRectTransform.anchorMax = new Vector2(0.5f, 0);
            popupRectTransform.pivot     = new Vector2(0.5f, 0);
            break;
        case PopupAnchors.bottomRight:
            popupRectTransform.anchorMin = new Vector2(1, 0);
            popupRectTransform.anchorMax = new Vector2(1, 0);
            popupRectTransform.pivot     = new Vector2(1, 0);
            break;
        case PopupAnchors.right:
            popupRectTransform.anchorMin = new Vector2(1, 0);
            popupRectTransform.anchorMax = new Vector2(1, 0);
            popupRectTransform.pivot     = new Vector2(1, 0.5f);
            break;
        case PopupAnchors.left:
            popupRectTransform.anchorMin = new Vector2(0, 0.5f);
            popupRectTransform.anchorMax = new Vector2(0, 0.5f);
            popupRectTransform.pivot     = new Vector2(0, 0.5f);
            break;
        case PopupAnchors.center:
        default:
            popupRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            popupRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            popupRectTransform.pivot     = new Vector2(0.5f, 0.5f);
            break;
        }
    }

    private void SetSize(PopupSize size, Vector2 sizeOffset) {
        // Each size is a base size plus the step's offset: large with offset (20, -50) gives 520
        // by 300. Any unlisted size uses medium.
        switch (size) {
        case PopupSize.small:
            popupRectTransform.sizeDelta = new Vector2(300, 220) + sizeOffset;
            break;
        case PopupSize.large:
            popupRectTransform.sizeDelta = new Vector2(500, 350) + sizeOffset;
            break;
        case PopupSize.square:
            popupRectTransform.sizeDelta = new Vector2(400, 400) + sizeOffset;
            break;
        case PopupSize.medium:
        default:
            popupRectTransform.sizeDelta = new Vector2(400, 300) + sizeOffset;
            break;
        }
    }
}
