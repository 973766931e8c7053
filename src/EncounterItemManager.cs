/*
 * Holds references to the title, description and debug-id text fields and the button of an
 * encounter entry.
 */
using com.belvaro;
using EpicServerCore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class EncounterItemManager : MonoBehaviour
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;
    public TextMeshProUGUI debugId;

    public Button button;

    public void Init(CardScriptData encounter)
    {
    }




}
