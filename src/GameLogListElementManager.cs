/*
 * Handles clicks on a game log entry. It finds the TextMeshPro link under the mouse in the title
 * and, for link ids of the form "card:<id>", shows that card in the card view panel.
 */
using UnityEngine;
using EpicServerCore;
using TMPro;
using com.belvaro;
using System;

public class GameLogListElementManager : MonoBehaviour
{
    // Variables
    public TextMeshProUGUI title;
    public TextMeshProUGUI details;

    // State
    bool _opened = false;

    // Params
    float _defHeight;

    // ClickMethods
    public void Close()
    {
        if (!_opened)
            return;

        _opened = false;
    }

    public void Open()
    {

    }

    public void Toggle()
    {
        // Returns -1 when the pointer is over no link. The UI camera is passed so that screen
        // coordinates map onto the text.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(title, Input.mousePosition, BattleboardUIController.Instance.uiCamera);

        QualeniaLogger.Log("[Toggle] linkIndex = " + linkIndex);

        if (linkIndex != -1)
        { // was a link clicked?
            TMP_LinkInfo linkInfo = title.textInfo.linkInfo[linkIndex];

            HandleLink(linkInfo);
        }
    }

    void HandleLink(TMP_LinkInfo linkInfo)
    {
        QualeniaLogger.Log("[HandleLink] linkid = " + linkInfo.GetLinkID());

        // Example: link id "card:abc" splits into "card" and "abc", and "abc" goes to the card
        // view panel. Links with other prefixes are ignored.
        var split = linkInfo.GetLinkID().Split(new char[] { ':' });

        if (split[0] == "card")
        {
            QualeniaLogger.Log("[HandleLink] show card [" + split[1] + "]");

            BattleboardUIController.Instance.panels.cardViewPanel.SetCard(split[1]);
            BattleboardUIController.Instance.panels.cardViewPanel.ShowInstantly();
        }
    }
}
