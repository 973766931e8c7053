/*
 * Announces phase changes once for each new combination of phase and initiative player. It queues
 * a text animation naming the initiative player and the phase, then sets a static label naming
 * whose turn it is along with the phase description. Descriptions come from a JSON text resource
 * loaded at Start into a map from phase name to text. Unknown phases fall back to the raw phase
 * name. The label update and the animation are both added to the card system's animation
 * controller, so they run in that queue rather than immediately.
 */
using System.Collections.Generic;
using EpicServerCore;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;

public class PhaseChangeText : MonoBehaviour {

    public GameObject textAnimation;
    public TextMeshProUGUI staticInfoText;

    private string _staticInfoValue;
    private string _lastPhase;

    /// <summary>
    /// Keyed by the phase enum's name as a string.
    /// </summary>
    private Dictionary<string, string> _pasesDescriptions;

    void Start()
    {
        InitPhasesDescriptions();
    }

    public void OnPhaseChange(PhaseInfo phase)
    {
        // Enum plus string concatenation, e.g. phase Block with initiative player 2 gives
        // "Block2". A change of current player alone gives the same key and is not announced.
        string phaseDesc = phase.Phase + phase.InitiativePlayerId.ToString();
        Battleboard.Instance.Logger.Log("phaseDesc = [" + phase.Phase + phase.InitiativePlayerId + "] ? this._lastPhase = [" + this._lastPhase + "]");
        if (phaseDesc == _lastPhase)
        {
            return;
        }

        // The key is recorded before the player check below, so an early call still marks this
        // combination as seen.
        this._lastPhase = phaseDesc;
        // Cleared at once and refilled only when the queued delegate runs.
        staticInfoText.text = string.Empty;

        if (Battleboard.Instance.myPlayer == null || Battleboard.Instance.myPlayer.Player == null)
        {
            com.belvaro.QualeniaLogger.LogWarning("[OnPhaseChange] too early called");
            return;
        }

        bool isTurn = phase.CurrentPlayerId == Battleboard.Instance.myPlayer.Player.Id;
        bool isInitiative = phase.InitiativePlayerId == Battleboard.Instance.myPlayer.Player.Id;

        // Both names default to the local player and are swapped for the opponent's when the turn
        // or initiative is not the local player's.
        string turnDesc = Battleboard.Instance.myPlayer.Player.Name + "'s Turn";
        string initiativeName = Battleboard.Instance.myPlayer.Player.Name;

        if (!isTurn)
        {
            turnDesc = Battleboard.Instance.oppPlayer.Player.Name + "'s Turn";
        }

        if (!isInitiative) {
            initiativeName = Battleboard.Instance.oppPlayer.Player.Name;
        }

        _staticInfoValue = (turnDesc + "\n" + GetPhaseDescription(phase.Phase.ToString()));

        var anim1 = GameObject.Instantiate(textAnimation);
        anim1.transform.SetParent(this.transform, false);
        anim1.transform.localPosition = Vector3.zero;

        var uitxtanim1 = anim1.GetComponent<UITextAnimation>();
        uitxtanim1.controller = Battleboard.Instance.cardSystem.animController;
        uitxtanim1.target = uitxtanim1.gameObject;

        var txt1 = anim1.GetComponent<TextMeshProUGUI>();
        txt1.text = (initiativeName + "\n" + GetPhaseDescription(phase.Phase.ToString()));

        // The label delegate is queued before the animation built from this text, so the label
        // updates first in the queue.
        txt1.enabled = false;
        Battleboard.Instance.cardSystem.animController.Add(new DelegateAnim((() =>
        {
            this.staticInfoText.text = _staticInfoValue;
        })));

        Battleboard.Instance.cardSystem.animController.Add(uitxtanim1.CreateAnim());
    }

    private void InitPhasesDescriptions() {
        this._pasesDescriptions = new Dictionary<string, string>();
        // Expects a resource named PhasesDescriptions holding a JSON object whose values convert
        // to strings.
        string json = Resources.Load<TextAsset>("PhasesDescriptions").ToString();
        JObject jsonObject = JObject.Parse(json);

        foreach (KeyValuePair<string, JToken> valuePair in jsonObject) {
            // A repeated key overwrites the earlier value.
            _pasesDescriptions[valuePair.Key] = valuePair.Value.ToObject<string>();
        }
    }

    private string GetPhaseDescription(string key) {
        if (this._pasesDescriptions != null && this._pasesDescriptions.ContainsKey(key)) {
            return this._pasesDescriptions[key];
        }

        com.belvaro.QualeniaLogger.LogWarning("[GetPhaseDescription] key '" + key + "' is not found in _pasesDescriptions");
        // Falls back to the key, so the raw phase name is shown and a warning is logged.
        return key;
    }
}
