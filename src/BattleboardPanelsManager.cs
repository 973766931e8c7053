/*
 * Holds references to the battle board's card, power, end-game and AI debug panels, and switches
 * the info UI layer on or off.
 */
using EpicServerCore;
using UnityEngine;
using UnityEngine.UI;

public class BattleboardPanelsManager : MonoBehaviour {
    public CardActionsPanel cardActionsPanel;
    public CardViewPanel cardViewPanel;
    public CardPowersPanel cardPowersPanel;
    public GameEndPanel gameEndPanel;
    public AIDebugCardActionsPanel aiDebugCardActionsPanel;

    public GameObject infoUILayer;

    public void SwitchInfoUILayer(bool status) {
        infoUILayer.SetActive(status);
    }
}
