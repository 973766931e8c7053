/*
 * Shows a card with its property list and fills action buttons from what an ActionCard allows:
 * play, attack, block and each card power. SetPropertiesCard rebuilds only the property list and
 * keeps the buttons hidden. SetAction calls it, then adds buttons, storing one delegate per button
 * in _delegates and, for powers, the power id under that button's index in _powersIds. OnClick
 * runs the stored delegate, plays the mapped power and then closes. Closing hides the panel and
 * reports a panel close to the tutorial controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EpicServerCore;
using Rivals.GameLogic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardActionsPanel : PanelBase {
    public ButtonWithCostsManager[] buttons;
    public RawImage cardSprite;

    public GameObject buttonsHolder;

    public GameObject propertiesListHolder;
    public GameObject propertyManagerPrefab;
    public TextMeshProUGUI DebugText;

    public Transform cardHolder;

    public GameObject leftArrow;
    public GameObject rightArrow;

    public UiElementSwipeCatcher swipeCatcher;

    private KeywordsRepository _keywordsRepository;
    private List<Action> _delegates = new List<Action>();
    /// <summary>
    /// Button index to power id; only AddButtonPowers writes to it.
    /// </summary>
    private Dictionary<int, int> _powersIds = new Dictionary<int, int>();

    Vector3 _cardDefPosition = Vector3.zero;
    ActionCard _actionCard;
    /// <summary>
    /// Filter from SetAction; the value "declareOnly" removes the Play and power buttons.
    /// </summary>
    string _filter;

    public void SetAction(ActionCard actionCard, string filter) {
        SetPropertiesCard(actionCard.Card);
        _actionCard = actionCard;
        _filter = filter;

        foreach (var b in buttons) {
            b.gameObject.SetActive(false);
        }

        _delegates.Clear();
        _powersIds.Clear();

        // All buttons were hidden above, so each add takes the next button in array order and its
        // delegate lands at the same index in _delegates. With Play, Attack and two powers, index
        // 0 is Play, 1 is Attack, and 2 and 3 are the powers.
        if (_actionCard.CanPlay && filter != "declareOnly") {
            AddButton("Play", () => { Battleboard.Instance.PlayCard(actionCard); });
        }

        if (_actionCard.CanAttack) {
            AddButton("Attack", () => { Battleboard.Instance.inputModes.declareAttakersInput.DeclareCardAttack(_actionCard.Card); });
        }
        
        if (_actionCard.CanBlock) {
            AddButton("Block", () => { Battleboard.Instance.inputModes.declareBlockersInput.DeclareCardBlock(_actionCard.Card); });
        }

        if (_actionCard.CanUsePowers && _actionCard.Powers != null && _actionCard.Powers.Count > 0  && filter != "declareOnly") {
            for (var i = 0; i < _actionCard.Powers.Count; i++) {
                // Power buttons store a null delegate; OnClick skips it and plays the power
                // through _powersIds instead.
                AddButtonPowers(_actionCard.Powers[i], null);
            }
        }

        if (_actionCard.Card != null) {
            cardSprite.texture = ArtResources.Instance.GetCardFace(_actionCard.Card.StringId);
            var card = _actionCard.Card;
            var tags = new List<string>();
            
            if (_actionCard.Card.Type == CardType.Champion) {
                tags.Add($"pos:{_actionCard.Card.Position}");
            }
            
            tags.AddRange(_actionCard.Card.PropertiesData.Select(p => $"{p.Name}:{p.Timing}"));
            // Replaces the text set by SetPropertiesCard with "pos:N" for champions plus one
            // "Name:Timing" tag per property.
            DebugText.text = string.Join(",", tags.ToArray());
        } 

        // The buttons are shown only here; a call to SetPropertiesCard alone leaves them hidden.
        buttonsHolder.SetActive(true);

        if (LoginInfo.Instance == null || !LoginInfo.Instance.IsDev) {
            DebugText.text = string.Empty;
        }
    }

    public void SetPropertiesCard(CardData cardData) {
        buttonsHolder.SetActive(false);

        // includeInactive is true, so hidden property rows are removed as well.
        CardPropertyElementManager[] oldProperties = propertiesListHolder.transform.GetComponentsInChildren<CardPropertyElementManager>(true);
        for (var i = 0; i < oldProperties.Length; i++)
            Destroy(oldProperties[i].gameObject);

        cardSprite.texture = ArtResources.Instance.GetCardFace(cardData.StringId);

        if (DebugText != null) DebugText.text = cardData.ToString();
            
        // Non-permanent properties are listed first and permanent ones after, each group sorted by
        // name; card keywords come last as permanent rows.
        AddProperties(cardData.PropertiesData.ToList()
            .Where(p => p.Timing != BuffTiming.Permanent)
            .OrderBy(p => p.Name));
        
        AddProperties(cardData.PropertiesData.ToList()
            .Where(p => p.Timing == BuffTiming.Permanent)
            .OrderBy(p => p.Name));

        // Created on first use and reused after that.
        if (_keywordsRepository == null) {
            _keywordsRepository = new KeywordsRepository();
        }

        var keywords = (_keywordsRepository.GetKeywordsForCard(cardData.StringId));
        if (keywords != null) {
            foreach (var k in keywords) {
                AddProperty(k.Key, k.Value, BuffTiming.Permanent);
            }
        }
    }

    void AddProperties(IEnumerable<PropertyData> properties) {
        foreach (var p in properties) {
            AddProperty(p);
        }
    }

    private void AddProperty(PropertyData property) {
        // Regular properties marked not visible are skipped. Entries of any other data type always
        // show, with text that names their source in bold.
        if (property.Type == CardDataType.Property &&
            !CardProperties.Get(0, property.Name).Visible) {
            return;
        }

        string text = property.Type == CardDataType.Property
            ? CardProperties.Get(0, property.Name).Description
            : $"Buff from <b><#f3d85a><nobr>{property.SourceName}</nobr></color></b>";


        AddProperty(property.Name, text, property.Timing);
    }

    void AddProperty(string name, string text,
        BuffTiming timing = BuffTiming.Permanent) {
        var go = Instantiate(propertyManagerPrefab);
        go.transform.SetParent(propertiesListHolder.transform, false);
        var manager = go.GetComponent<CardPropertyElementManager>();
        // Each row is given the shared property info popup from BattleboardUIController.
        manager.Init(BattleboardUIController.Instance.cardPropertyInfoPopup, name, text, timing);
    }

    public void OnClick(int i) {
        if (!panelClickAllowed) {
            Battleboard.Instance.Logger.LogWarning("click is not allowed yet!");
            return;
        }

        if (_delegates[i] != null) {
            _delegates[i]();
        }

        if (_powersIds.ContainsKey(i)) {
            Battleboard.Instance.PlayCardPower(_actionCard, _powersIds[i]);
        }

        Close();
    }

    public void Close() {
        HideInstantly();
        buttonsHolder.SetActive(false);
        
        
        EpicTutorial.TutorialController.Instance.NextStepStartInput(
            null,
            EpicTutorial.StepStartType.panelclose
        );
    }

    void AddButton(string text, Action act) {
        // Takes the first inactive button. When every button is already active, nothing is shown
        // and no delegate is stored.
        foreach (var b in buttons) {
            if (!b.gameObject.activeSelf) {
                Battleboard.Instance.Logger.Log("[CardActionsPanel] [AddButton] {0}", text);
                b.gameObject.SetActive(true);

                b.InitStatus();
                b.button.SetText(text);

                _delegates.Add(act);
                break;
            }
        }
    }

    void AddButtonPowers(PowerData power, Action act) {
        foreach (var b in buttons) {
            if (!b.gameObject.activeSelf) {
                
                Battleboard.Instance.Logger.Log("[CardActionsPanel] [AddButtonPowers] {0}", power.Description);
                b.gameObject.SetActive(true);
                b.button.SetText(power.Description);
                b.InitStatus(power.Costs);

                _delegates.Add(act);
                // The power id is keyed by the index of the delegate just added, which is this
                // button's position.
                _powersIds.Add(_delegates.Count - 1, power.Id);
                break;
            }
        }
    }

    private void OnEnable() {
        if (_cardDefPosition == Vector3.zero) {
            _cardDefPosition = cardHolder.localPosition;
        }

        cardHolder.localPosition = _cardDefPosition;
    }
}
