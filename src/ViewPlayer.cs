/*
 * Displays one player on the battleboard. Setting Player refreshes the name, status counters, deck
 * count and pass buttons. Other methods load the avatar texture onto the face material, tint it,
 * manage highlights, look up prefabs by name and show an AI evaluation value.
 */
using System.Collections.Generic;

using UnityEngine;
using com.belvaro;
using EpicServerCore;
using TMPro;

public class ViewPlayer : MonoBehaviour {

    public FlexEventTrigger flexEventTrigger;

    public QualeniaInputAssignment defaultAssignment;
    public PlayerStatusManager playerStatus;
    public TextMeshProUGUI playerName;
    public PrefabManager highlightPrefabManager;
    public EffectsManager effectsManager;
    public Canvas playerInfoCanvas;
    public TextMeshValueManagerUI deckCounter;
    public PassButtonManager passButton;
    public PassButtonManager endturnButton;

    public PassButtonManager combatPassButton;

    // Only for opponent, in SP
    public PassButtonManager forcePassButton;
    public PassButtonInformer passButtonInformer;

    public GameObject[] prefabs;

    public TextMeshValueManagerUI aiEvalDebugValue;

    private PlayerData _player;
    private Material _faceMaterial;

    public PlayerData Player {
        get { return _player; }
        // Every assignment, including through UpdatePlayerData, runs UpdateStatusVisual at once,
        // so the value must not be null.
        set {
            _player = value;
            UpdateStatusVisual();
        }
    }

    public void UpdatePlayerData(PlayerData data) {
        Player = data;
    }

    public List<ViewCard> DeckCards { get; set; }

    public void UpdateAvatarImage() {

        // The face material is fetched on first use and cached for later calls.
        if (_faceMaterial == null) {
            _faceMaterial = GetFaceMaterial();
        }

        if (string.IsNullOrEmpty(Player.Avatar)) {
            // An empty avatar name is replaced in the player data itself, so the fallback persists
            // for later calls.
            Player.Avatar = "MurderousNecromancer";
            QualeniaLogger.LogWarning("Empty avatar string for player: " + Player.Name);
        }

        Texture tex = Resources.Load<Texture>("Avatars/" + Player.Avatar);
        // A missing texture falls back to the necromancer avatar and then to the succubus avatar
        // under Resources/Avatars.
        if (tex == null) {
            tex = Resources.Load<Texture>("Avatars/MurderousNecromancer");
        }
        if (tex == null) {
            tex = Resources.Load<Texture>("Avatars/Succubus");
        }

        _faceMaterial.mainTexture = tex;
    }

    public void HighlightOn(GameObject glowPrefab) {
        highlightPrefabManager.SetPrefab(glowPrefab);
    }

    public void HighlightOff() {
        highlightPrefabManager.Destroy();
    }

    public void SetCardColor(Color color) {
        if (_faceMaterial == null) {
            _faceMaterial = GetFaceMaterial();
        }

        _faceMaterial.color = color;
    }

    public void ApplyAssignments(QualeniaInputAssignment assignment = null) {
        if (assignment == null) {
            assignment = defaultAssignment;
        }
        // With no argument and no default assignment, nothing is assigned.
        if (assignment != null) {
            assignment.target = gameObject;
            assignment.Assign();
        }
    }


    public GameObject GetPrefabByName(string name) {

        // Returns the first prefab with exactly this name, or null after logging a warning.
        for (int i = 0; i < prefabs.Length; ++i) {

            if (prefabs[i].name == name) {
                return prefabs[i];
            }
        }

        Battleboard.Instance.Logger.LogWarning("[ViewPlayer] [GetPrefabByName] cannot find prefab by name [" + name + "]");

        return null;
    }

    public void UpdateAIDebugView(EffectTarget et) {
        // A null target hides the AI debug value.
        if (et != null) {
            aiEvalDebugValue.Show(et.HighestEval.Weight.ToString());
        }
        else {
            aiEvalDebugValue.Hide();
        }
    }

    private Material GetFaceMaterial() {
        // Only the renderer's first material serves as the face.
        return gameObject.GetComponent<Renderer>().materials[0];
    }

    private void UpdateStatusVisual() {

        playerStatus.UpdateStatusCounters(Player);
        playerName.text = Player.Name;

        deckCounter.Show(Player.DeckCount.ToString());

        // Each pass button is optional, and each one present is enabled only when the player can
        // pass.
        if (passButton != null) {
            passButton.SetStatus(!Player.CantPass);
        }
        if (endturnButton != null) {
            endturnButton.SetStatus(!Player.CantPass);
        }

        if (combatPassButton != null) {
            combatPassButton.SetStatus(!Player.CantPass);
        }

        if (forcePassButton != null) {
            // The force-pass button is also hidden outright while passing is blocked.
            forcePassButton.gameObject.SetActive(!Player.CantPass);
            forcePassButton.SetStatus(!Player.CantPass);
        }

        if (passButtonInformer != null) {
            // The informer gets the blocking reason, or null to clear it.
            if (Player.CantPass) {
                passButtonInformer.Init(Player.CantPassReason);
            } else {
                passButtonInformer.Init(null);
            }
        }
    }
}
