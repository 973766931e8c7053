/*
 * Shows an info button only when info text is given; clicking it opens the info popup with that
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

public class PassButtonInformer : MonoBehaviour {

    public CanvasGroup canvasGroup;
    private string _info;

    public void Init(string info)
    {
        _info = info;
        // Null or empty info makes the button invisible, unclickable and transparent to raycasts.
        if (string.IsNullOrEmpty(_info))
        {
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }
        else
        {
            canvasGroup.alpha = 1;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }
    }

    public void OnClick()
    {
        BattleboardUIController.Instance.infoPopup.Show(string.Empty, _info, "OK");
    }
}
