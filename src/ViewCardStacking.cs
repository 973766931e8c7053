/*
 * Tracks a card's place in a visual stack. A master holds the list of child card objects and shows
 * a count badge, and a child keeps a reference to its master. The badge counts the master itself,
 * so two children display "x3", while a null or empty list hides the badge.
 */
using UnityEngine;
using System.Collections.Generic;
using com.belvaro;

public class ViewCardStacking : MonoBehaviour {
    public TextMeshValueManagerUI stackedVal;

    List<GameObject> _childStackCards;
    GameObject _masterStackCard;

    public void SetAsMaster(List<GameObject> childs)
    {
        _childStackCards = childs;

        // +1 means "master" card
        if (_childStackCards != null && _childStackCards.Count > 0)
        {
            ShowStacked(_childStackCards.Count + 1);
        }
        else
        {
            ShowStacked(0);
        }
    }

    public List<GameObject> GetStackChilds()
    {
        // Logs a warning whenever the list is non-empty, then returns it, which may be null.
        if (_childStackCards != null && _childStackCards.Count > 0)
        {
            QualeniaLogger.LogWarning(name + " has " + _childStackCards.Count + " childs");
        }

        return _childStackCards;
    }

    public void SetAsChild(GameObject masterCard)
    {
        _masterStackCard = masterCard;
    }

    public GameObject GetStackMaster()
    {
        return _masterStackCard;
    }

    void ShowStacked(int val)
    {
        if (val > 0)
        {
            stackedVal.Show("x" + val);
        }
        else
        {
            stackedVal.Hide();
        }
    }
}
