/*
 * Sets up a button that shows which costs an action carries and, optionally, a card picture.
 * InitStatus first sets the button's interactable state and hides all cost icons, then turns on
 * one icon for each listed cost. Calling it again therefore fully replaces the previous display; a
 * repeated cost only re-enables the same icon, and an unknown cost is logged as a warning.
 * InitCard shows the card face fetched from ArtResources for a non-empty id, and hides the holder
 * for a null or empty id.
 */
using System.Collections.Generic;
using com.belvaro;
using EpicServerCore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ButtonWithCostsManager : MonoBehaviour
{
    public ButtonWithTextMesh button;

    public GameObject cardImageHolder;
    public RawImage cardImage;

    public GameObject breakCostIcon;
    public GameObject coinCostIcon;
    public GameObject expendCostIcon;
    public GameObject healthCostIcon;

    public TextMeshProUGUI multyInfo;

    [HideInInspector]
    public int id;

    public void InitStatus(List<PowerCostEnum> costs = null, bool available = true)
    {
        button.interactable = available;

        breakCostIcon.SetActive(false);
        coinCostIcon.SetActive(false);
        expendCostIcon.SetActive(false);
        // The health icon is optional on some buttons; a Health cost with no icon assigned
        // shows no icon below.
        if (healthCostIcon != null)
        {
            healthCostIcon.SetActive(false);
        }

        // A null list leaves every cost icon hidden, so the button shows no costs.
        if (costs == null)
        {
            return;
        }

        foreach (PowerCostEnum cost in costs)
        {
            QualeniaLogger.Log("[ButtonWithCostsManager] [InitStatus] cost -> " + cost);
            switch (cost)
            {
                case PowerCostEnum.Coin:
                    coinCostIcon.SetActive(true);
                    break;
                case PowerCostEnum.Break:
                    breakCostIcon.SetActive(true);
                    break;
                case PowerCostEnum.Expend:
                    expendCostIcon.SetActive(true);
                    break;
                case PowerCostEnum.Health:
                    if (healthCostIcon != null)
                    {
                        healthCostIcon.SetActive(true);
                    }
                    break;
                default:
                    QualeniaLogger.LogWarning("[ButtonWithCostsManager] [InitStatus] cost '" + cost + "' is not handled");
                    break;
            }
        }
    }

    public void InitCard(string id)
    {
        QualeniaLogger.Log("[ButtonWithCostsManager] [InitCard] " + id);
        // A button without the picture objects assigned ignores card ids entirely.
        if (cardImage == null || cardImageHolder == null)
        {
            return;
        }
        if (!string.IsNullOrEmpty(id))
        {
            cardImage.texture = ArtResources.Instance.GetCardFace(id);
            cardImageHolder.SetActive(true);
        }
        else
        {
            cardImageHolder.SetActive(false);
        }
    }

}
