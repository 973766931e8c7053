/*
 * Implements one counter badge: Init shows the count and keeps the converted description, and a
 * click asks the owning CardCountersManager to show that description. Init must run before
 * OnClick.
 */
using TMPro;
using UnityEngine;

public class CounterManager : MonoBehaviour
{
    public TextMeshProUGUI textValue;
    private string _description;
    private CardCountersManager _ccm;

    public void Init(CardCountersManager ccm, string count, string description)
    {
        textValue.text = count;
        _description = EpicGameController.TextIconsMatcher(description);
        _ccm = ccm;
    }

    public void OnClick()
    {
        _ccm.ShowTip(gameObject, _description);
    }

}
