/*
 * Renders one card on the board from its CardData and keeps its extras in step. Assigning Card
 * keeps a copy of the previous data and rebuilds the view: name, face texture, stat and cost
 * labels, counters, and named child prefabs taken from the prefabs array. ApplyUIAnims compares
 * new data with the last stored move data to start attack, block or return moves on Battleboard.
 * It also queues a rotation that matches the card position. Visibility events from the
 * ScrollerItem add or remove the Airborne effect, and UpdateAIDebugView shows the AI evaluation
 * weight for the card.
 */
using UnityEngine;
using EpicServerCore;
using System.Collections.Generic;
using System;
using System.Linq;
using DG.Tweening;

public class ViewCard : MonoBehaviour
{
    /// <summary>
    /// Last data given to ApplyUIAnims, kept only while the card is in play, attacking or blocking.
    /// Null means the next call starts no move.
    /// </summary>
    CardData _prevMoveCardData;

    /// <summary>
    /// Copy of the data held before the latest Card assignment.
    /// </summary>
    CardData _prevCardData;
    CardData _card;

    public GameObject cardObject;
    public Canvas cardInfoCanvas;

    ActionCard _actionCard;

    public PrefabManager highlightPrefabManager;

    public TextMeshValueManagerUI offenceText;
    public TextMeshValueManagerUI currentDamageText;
    public TextMeshValueManagerUI currentDefenseText;
    public TextMeshValueManagerUI goldCostVal;
    public TextMeshValueManagerUI silverCostVal;
    public TextMeshValueManagerUI quantityVal;
    public Transform tokenOffenceDefPos;
    public Transform tokenOriginalDefenseDefPos;
    public Transform tokenCurrentDamageDefPos;

    public ViewCardStacking cardStacking;
    public GameObject[] prefabs;
    public EffectsManager effectsManager;
    public CardCountersManager countersManager;

    public TextMeshValueManagerUI aiEvalDebugValue;
    public GameObject zoomButton;

    /// <summary>
    /// Quantity is shown only when above 1, and only when UpdateView runs. Changing it takes effect
    /// on the next Card assignment or queued view update.
    /// </summary>
    [HideInInspector]
    // Quantity displays on "tray" cards
    public int quantity = 0;

    ScrollerItem _scrollerItem;

    /// <summary>
    /// Fetched lazily from the renderer's first material and cached. Renderer.materials returns
    /// per-renderer instances, so caching keeps SetCardColor and SetCardFace working on one
    /// instance.
    /// </summary>
    Material _faceMaterial = null;

    /// <summary>
    /// Prefab instances spawned under cardObject, keyed by prefab name, with at most one instance
    /// per name.
    /// </summary>
    Dictionary<string, GameObject> _instantiatedPrefabs;

    public CardData Card
    {
        get { return _card; }
        set
        {
            // Only a non-null previous value is copied. Every assignment rebuilds the view, even
            // when the same object is assigned again.
            if (_card != null)
                _prevCardData = _card.Copy();

            _card = value;
            UpdateView();
        }
    }

    public ActionCard ActionCard
    {
        get { return _actionCard; }
        set { _actionCard = value; }
    }

    [HideInInspector]
    public ScrollerItem ScrollerItem
    {
        get { return _scrollerItem; }
    }

    void Awake()
    {
        _instantiatedPrefabs = new Dictionary<string, GameObject>();

        // A ScrollerItem must be on the same object, because its visibility events are subscribed
        // below.
        _scrollerItem = gameObject.GetComponent<ScrollerItem>();

        if (cardStacking == null)
        {
            cardStacking = gameObject.GetComponent<ViewCardStacking>();
        }

        // If card is not visible on screen,
        // we don't need to compute every aura/permanent animation
        _scrollerItem.onVisible.AddListener(OnCardVisible);
        _scrollerItem.onInvisible.AddListener(OnCardInvisible);
    }

    public void UpdateCardData(CardData data)
    {
        Card = data;
    }

    public void HighlightOn(GameObject glowPrefab)
    {
        highlightPrefabManager.SetPrefab(glowPrefab);
    }

    public void HighlightOff()
    {
        highlightPrefabManager.Destroy();
    }

    public void SetZoomButtonaActive(bool state)
    {
        zoomButton.SetActive(state);
    }

    public void SetCardColor(Color color)
    {
        if (_faceMaterial == null)
            _faceMaterial = this.GetFaceMaterial();

        _faceMaterial.color = color;
    }

    // Doesn't move the card to another location.
    //
    // It simulates view of CardData.Location property.
    public void SetLocation(CardLocation location)
    {
        // The location changes on the data at once, but the card is redrawn only when the queued
        // animation runs.
        Card.Location = location;

        Battleboard.Instance.cardSystem.animController.Add(
            new DelegateAnim(() =>
                {
                    UpdateView();
                }, "Update card view (" + Card.Name + ")")
        );
    }

    public void DestroyWithDelay(float time)
    {
        // Invoke calls the private Destroy method by its name after the delay in seconds, so
        // renaming that method would quietly stop this from working.
        Invoke("Destroy", time);
    }

    public void ApplyUIAnims(CardData cardData)
    {
        // Example: if the stored data is not an attacker and the new data is, an Attack move
        // starts. If the stored data was attacking, and the new data is neither attacker nor
        // blocker and still in play, a Move back starts. At most one branch fires, and attacker is
        // checked first.
        if (_prevMoveCardData != null)
        {
            if (!_prevMoveCardData.Is("Attacker") && cardData.Is("Attacker"))
            {
                Battleboard.Instance.MoveCards(new CardData[] { cardData }, MoveCardReason.Attack);
            }
            else if (!_prevMoveCardData.Is("Blocker") && cardData.Is("Blocker"))
            {
                Battleboard.Instance.MoveCards(new CardData[] { cardData }, MoveCardReason.Block);
            }
            else if (_prevMoveCardData.Is("Attacker") || _prevMoveCardData.Is("Blocker"))
            {
                if (!cardData.Is("Attacker") && 
                    !cardData.Is("Blocker") && 
                     cardData.Location == CardLocation.InPlay)
                {
                    Battleboard.Instance.MoveCards(new CardData[] { cardData }, MoveCardReason.Move);
                }
            }
        }

        Battleboard.Instance.cardSystem.animController.Add(
            new DelegateAnim(() =>
                {
                    SetCardRotation(cardData);
                }, "Rotate card delegate")
        );

        // The new data becomes the baseline but is dropped when the card is out of play and
        // neither attacking nor blocking. A card leaving play therefore starts the next comparison
        // with no baseline.
        _prevMoveCardData = cardData;

        if (_prevMoveCardData.Location != CardLocation.InPlay && 
            !_prevMoveCardData.Is("Attacker") && 
            !_prevMoveCardData.Is("Blocker"))
        {
            _prevMoveCardData = null;
        }
    }

    public GameObject GetPrefabByName(string name)
    {
        // Linear search by GameObject name. A miss logs a warning and returns null, which
        // AddPrefab treats as nothing to add.
        for (int i = 0; i < prefabs.Length; i++)
        {
            if (prefabs[i].name == name)
                return prefabs[i];
        }

        Battleboard.Instance.Logger.LogWarning("[ViewCard] [GetPrefabByName] cannot find prefab by name [" + name + "]");

        return null;
    }

    public bool IsTheSame(ViewCard vc)
    {
        // Card data must match via CardData.Compare, and both views must sit under the same parent
        // transform.
        if (!this.Card.Compare(vc.Card))
            return false;

        if (this.transform.parent != vc.transform.parent)
            return false;

        // Position and rotation are ignored.
        // These properties are using in animations and must not prevent merging f.e. all champions to stack.

        return true;
    }

    // View
    void UpdateView()
    {
        this.name = _card.StringId + " (" + _card.Id + ")";

        this.SetCardFace(ArtResources.Instance.GetCardFace(_card.StringId));

        // Stats are shown for any in-play card and for cards in the local player's hand;
        // everywhere else they are hidden.
        bool isInController = false;

        if (Card.Location == CardLocation.InPlay)
        {
            isInController = true;
        }
        if (Card.ControllerId == Battleboard.Instance.myPlayer.Player.Id && (Card.Location == CardLocation.Hand))
        {
            isInController = true;
        }

        if (isInController)
        {
            // Only champions get offense, damage and defense labels, and damage shows only when
            // above zero. Token champions move the labels to the token anchor positions.
            if (Card.Type == CardType.Champion)
            {
                offenceText.Show(_card.Offense.ToString());

                if (_card.Damage > 0)
                    currentDamageText.Show(_card.Damage.ToString());
                else
                    currentDamageText.Hide();

                currentDefenseText.Show(_card.Defense.ToString());

                if(Card.Is("Token"))
                {
                    offenceText.transform.localPosition = tokenOffenceDefPos.localPosition;
                    currentDamageText.transform.localPosition = tokenCurrentDamageDefPos.localPosition;
                    currentDefenseText.transform.localPosition = tokenOriginalDefenseDefPos.localPosition;
                }
            }

            if (goldCostVal != null && silverCostVal != null)
            {
                // Example: GoldCost 3 shows "3" in gold and hides silver. GoldCost 0 shows silver
                // "0" and hides gold.
                if (Card.GoldCost > 0)
                {
                    goldCostVal.Show(Card.GoldCost.ToString());
                    silverCostVal.Hide();
                }
                else
                {
                    silverCostVal.Show("0");
                    goldCostVal.Hide();
                }
            }
        }
        else
        {
            offenceText.Hide();
            currentDefenseText.Hide();
            currentDamageText.Hide();
        }

        countersManager.UpdateCounters(Card.Counters);

        // Passes the scroller's current visibility so that an off-screen card does not spawn the
        // Airborne effect.
        CheckForAirborne(_scrollerItem.IsVisible);

        // Deploying
        if (Card.Is("Deploying") && !Card.Is(("Blitz")))
        {
            // Blitz suppresses the Deploying marker even while the card is deploying.
            AddPrefab("Deploying");
        }
        else
        {
            CleanFromPrefab("Deploying");
        }

        // Cast highlight
        if(Card.Location == CardLocation.SpellCast)
        {
            AddPrefab("CardEventHighlight");
        }
        else
        {
            CleanFromPrefab("CardEventHighlight");
        }

        // Exclamation Mark
        bool showExclamation = Card.Location == CardLocation.InPlay && (Card.Is("Unbanishable") || Card.Is("Unbreakable") || Card.Is("Untargetable"));

        // The marker appears for in-play cards that have any of Unbanishable, Unbreakable or
        // Untargetable.
        if (showExclamation)
        {
            AddPrefab("ExclamationMark");
        }
        else
        {
            CleanFromPrefab("ExclamationMark");
        }

        if (Card.Location == CardLocation.RemovedFromGame)
        {
            // The token deduction is queued and runs only when the animation controller reaches
            // it.
            Battleboard.Instance.cardSystem.animController.Add(new DelegateAnim(() =>
                {
                    Battleboard.Instance.DeductTokenCards(new[] { Card });
                })
            );
        }

        if (quantity > 1)
            quantityVal.Show(quantity.ToString());
        else
            quantityVal.Hide();
    }

    public void UpdateAIDebugView(TargetedEffectInfo effect)
    {
        // When the card is an effect target, ActionCard is cleared. AIDebugCardActionsManager then
        // treats the card as a target rather than as an action.
        if (effect != null)
        {
            var et = effect.Targets.FirstOrDefault(t => t.TargetType == TargetType.Card && t.Id == Card.Id);
            if (et != null)
            {
                aiEvalDebugValue.Show(et.HighestEval.Weight.ToString());
                ActionCard = null;
            }
            else
                aiEvalDebugValue.Hide();
        }
        else
        {
            if (ActionCard != null && ActionCard.HighestEval != null)
                aiEvalDebugValue.Show(ActionCard.HighestEval.Weight.ToString());
            else
                aiEvalDebugValue.Hide();
        }
    }

    void CheckForAirborne(bool isVisible = true)
    {
        // Airborne view
        if (Card != null && Card.Location == CardLocation.InPlay && Card.Is("Airborne") && isVisible)
        {
            AddPrefab("Airborne");
        }
        else
        {
            CleanFromPrefab("Airborne");
            cardObject.transform.localPosition = Vector3.zero;
        }
    }

    void AddPrefab(string name)
    {
        if (_instantiatedPrefabs.ContainsKey(name))
            return;

        GameObject prefab = GetPrefabByName(name);

        if (prefab != null)
        {
            GameObject instance = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
            // worldPositionStays false turns the instantiated zero position into a local offset,
            // so the effect sits at the card's origin.
            instance.transform.SetParent(cardObject.transform, false);
            _instantiatedPrefabs.Add(name, instance);
        }
    }

    void CleanFromPrefab(string name)
    {
        if (_instantiatedPrefabs.ContainsKey(name))
        {
            Destroy(_instantiatedPrefabs[name]);
            _instantiatedPrefabs.Remove(name);
        }
    }

    void SetCardRotation(CardData cd)
    {
        // Expended turns the card -90 degrees about Y, Flipped turns it 180, and Prepared returns
        // it to identity. Any other position only logs.
        switch (cd.Position)
        {
            case CardPosition.Expended:
                RotateCardTo(Quaternion.Euler(0, -90, 0));
                break;

            case CardPosition.Flipped:
                RotateCardTo(Quaternion.Euler(0, 180, 0));
                break;

            case CardPosition.Prepared:
                RotateCardTo(Quaternion.identity);
                break;

            default:
                Battleboard.Instance.Logger.LogWarning("[ViewCard] [SetCardRotation] CardData.Position [" + cd.Position + "] is not recognized");
                break;
        }
    }

    void RotateCardTo(Quaternion rotation)
    {
        if (!cardObject)
        {
            Battleboard.Instance.Logger.LogWarning("[ViewCard] [RotateCardTo] no cardObject in {0} card", this.gameObject.name);
            return;
        }
       
        var cardTransform = this.cardObject.transform;

        // Duration scales with the game's animation speed: a speed of 1 gives 0.95 seconds.
        // RotateMode.Fast takes the shortest rotation path.
        cardTransform.DOLocalRotate(
            rotation.eulerAngles,
            0.95f * EpicGameController.Instance.AnimationsSpeed,
            RotateMode.Fast);
    }

    void SetCardFace(Texture2D texture)
    {
        if (_faceMaterial == null)
            _faceMaterial = this.GetFaceMaterial();

        _faceMaterial.mainTexture = texture;
    }

    Material GetFaceMaterial()
    {
        return cardObject.GetComponent<Renderer>().materials[0];
    }

    void Destroy()
    {
        GameObject.Destroy(gameObject);
    }

    void OnCardVisible()
    {
        CheckForAirborne();
    }

    void OnCardInvisible()
    {
        CheckForAirborne(false);
    }
}
