/*
 * Shows an AI evaluation breakdown for one card: the card face, one list row per evaluation with
 * the modifiers behind its weight, and, for developer logins, a line of tags. SetAction and
 * SetEffectTarget both rebuild the rows through SetEvalsList, hide every action button and clear
 * the click state, so a reused panel starts from nothing. Each row is cloned from the listElement
 * template. OnClick runs whatever is stored for a button index and then closes; OnEnable puts the
 * card holder back at its first-seen position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EpicServerCore;
using Rivals.GameLogic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AIDebugCardActionsPanel : PanelBase {
    public ButtonWithCostsManager[] buttons;
    public RawImage cardSprite;

    public GameObject buttonsHolder;

    public GameObject listHolder;
    public GameObject listElement;
    public TextMeshProUGUI DebugText;

    public Transform cardHolder;

    public GameObject leftArrow;
    public GameObject rightArrow;

    public UiElementSwipeCatcher swipeCatcher;

    private KeywordsRepository _keywordsRepository;
    private List<Action> _delegates = new List<Action>();
    /// <summary>
    /// Maps a button index to the id of the card power that button plays; OnClick looks it up after
    /// running the delegate at that index.
    /// </summary>
    private Dictionary<int, int> _powersIds = new Dictionary<int, int>();

    /// <summary>
    /// Card holder's local position as first seen by OnEnable; zero means it has not been captured
    /// yet.
    /// </summary>
    Vector3 _cardDefPosition = Vector3.zero;
    ActionCard _actionCard;

    public void SetAction(ActionCard actionCard) {
        SetEvalsList(actionCard.Evals);
        _actionCard = actionCard;

        foreach (var b in buttons) {
            b.gameObject.SetActive(false);
        }

        _delegates.Clear();
        _powersIds.Clear();
        
        
        if (_actionCard.Card != null) {
            cardSprite.texture = ArtResources.Instance.GetCardFace(_actionCard.Card.StringId);
            var card = _actionCard.Card;
            var tags = new List<string>();
        
            // Only champions get a position tag, so a champion shows e.g. "pos:2" followed by one
            // "Name:Timing" tag per property, joined by commas.
            if (_actionCard.Card.Type == CardType.Champion) {
                tags.Add($"pos:{_actionCard.Card.Position}");
            }
                
            tags.AddRange(_actionCard.Card.PropertiesData.Select(p => $"{p.Name}:{p.Timing}"));
            DebugText.text = string.Join(",", tags.ToArray());
        } 
        
        // Runs after the tags are built, so without a login or without dev rights the debug text
        // always ends up empty.
        if (LoginInfo.Instance == null || !LoginInfo.Instance.IsDev) {
            DebugText.text = string.Empty;
        }
    }
    
    public void SetEffectTarget(EffectTarget et, string cardId) {
        // A target with no evaluations shows a one-row list holding HighestEval instead of an
        // empty list.
        SetEvalsList(et.Evals.Count>0 ? et.Evals : new List<CardEval>(){et.HighestEval});

        foreach (var b in buttons) {
            b.gameObject.SetActive(false);
        }

        _delegates.Clear();
        _powersIds.Clear();

        cardSprite.texture = ArtResources.Instance.GetCardFace(cardId);
        DebugText.text = string.Empty;
    }
    
    public void SetEvalsList(List<CardEval> evals) {
        // Old rows are found by their GameLogListElementManager component and destroyed; the
        // search skips inactive children, so only active rows are removed.
        GameLogListElementManager[] oldButtons = listHolder.transform.GetComponentsInChildren<GameLogListElementManager>();
        oldButtons.ToList().ForEach(e => Destroy(e.gameObject));

        Debug.LogWarning($"evals.Count = {evals.Count}");
        evals.ForEach(ce => {
           InitEvalInfoLine(ce); 
        });
    }

    void InitEvalInfoLine(CardEval ce) {
        var line = AddListElement();

        line.title.text = $"{ce.Type} | {ce.Weight}";
        // A ChoiceIndex of -1 is left out; any other value is appended, giving e.g. "Type | 5 |
        // chIdx=1".
        if (ce.ChoiceIndex != -1) line.title.text += " | chIdx=" + ce.ChoiceIndex;

        var modifiers = string.Empty;
        // Met modifiers are shown as-is; unmet ones are wrapped in a grey TextMeshPro colour tag.
        // Each modifier adds its text line and a "N value" line.
        ce.Modifiers.ForEach(mo => {
            if (mo.Met)
                modifiers += $"\n{mo.Text}\n{mo.Value} value\n";
            else
                modifiers += $"\n<#999999>{mo.Text}\n{mo.Value} value</color>\n";
        });
        line.details.text = modifiers;
        line.Open();
    }

    GameLogListElementManager AddListElement() {
        // Parented without keeping world position so the clone follows the list layout, and
        // activated explicitly so it shows even when the template is inactive.
        var go = Instantiate(listElement);
        go.transform.SetParent(listHolder.transform, false);
        go.SetActive(true);
        return go.GetComponent<GameLogListElementManager> ();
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
    }

    private void OnEnable() {
        // The first enable captures the layout position; every later enable snaps the card holder
        // back to it, undoing any offset applied while the panel was shown.
        if (_cardDefPosition == Vector3.zero) {
            _cardDefPosition = cardHolder.localPosition;
        }

        cardHolder.localPosition = _cardDefPosition;
    }
}
