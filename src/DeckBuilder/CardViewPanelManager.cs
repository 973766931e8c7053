/*
 * Shows one card's face, its keyword rows and its in-deck count in a panel, and turns close, add
 * and remove actions into calls on DeckBuilderManager. ShowCard stores the card, then builds the
 * keyword rows and the button states from it. DoAction reuses that stored card for every later add
 * or remove. UpdateState runs again after each add or remove, so the count label and both buttons
 * follow the card's inDeckQuantity.
 */
using com.belvaro;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using EpicCardsShared;
using EpicServerCore;
using System.Collections.Generic;
using System;
using TMPro;

namespace DeckBuilder
{
    public class CardViewPanelManager : PanelBase
    {
        public RawImage cardSprite;

        public TextMeshProUGUI cardCount;

        public Button addButton;
        public Button removeButton;
        
        public GameObject propertiesListHolder;
        public GameObject propertyManagerPrefab;
        
        /// <summary>
        /// Card currently shown. ShowCard sets it, and DoAction and UpdateState read it; it stays
        /// null until the first ShowCard call.
        /// </summary>
        private DbCard _currentCard;

        /// <summary>
        /// Created on the first SetCardProperties call and kept for later cards.
        /// </summary>
        private KeywordsRepository _keywordsRepository;
        
        private void Start()
        {

        }

        public void ShowCard(CardPropertyInfoPopup popup, DbCard c)
        {
            // Stored first because UpdateState reads the count from this field.
            _currentCard = c;
            cardSprite.enabled = true;
            cardSprite.texture = ArtResources.Instance.GetCardFace(_currentCard.stringId);
            SetCardProperties(popup, _currentCard.stringId);
            
            UpdateState();
            
            base.ShowInstantly();
        }

        public override void DoAction(string action)
        {
            // Trimmed and lower-cased, so " Add " or "ADD" picks the add case. Any other text is
            // only logged.
            switch (action.Trim().ToLowerInvariant())
            {
                case "close":
                    Close();
                    break;
                case "add":
                    DeckBuilderManager.Instance.AddCardToDeck(_currentCard);
                    // The label and buttons are refreshed from the card's inDeckQuantity, which
                    // the manager call is left to change.
                    UpdateState();
                    break;
                case "remove":
                    DeckBuilderManager.Instance.RemoveCardFromDeck(_currentCard);
                    UpdateState();
                    break;
                default:
                    QualeniaLogger.LogError("[CardViewPanelManager] [DoAction] " + action + " does not match allowed actions");
                    break;
            }
        }

        public void Close()
        {
            HideInstantly();
        }

        private void UpdateState()
        {
            // Cases with a limit of 3: a count of 3 turns add off and remove on; a count of 1
            // turns both on; a count of 0 turns add on and remove off. With no card both end off,
            // because the last check overrides the zero branch.
            int num = 0;
            if (_currentCard != null)
            {
                num = _currentCard.inDeckQuantity;
            }

            DeckBuilderManager.Instance.Logger.Log("[CardViewPanelManager] [UpdateState] count = " + num);

            cardCount.text = num.ToString();

            if (num > 0)
            {
                addButton.interactable = true;
                removeButton.interactable = true;
                if (num >= EpicConfig.deckMaxOneCardQuatity)
                {
                    addButton.interactable = false;
                }
            } else
            {
                addButton.interactable = true;
                removeButton.interactable = false;
            }
            if (_currentCard == null)
            {
                addButton.interactable = false;
                return;
            }
        }
        
        private void SetCardProperties(CardPropertyInfoPopup popup, string id)
        {
            // Passing true also finds rows on inactive children, so every row of the previous card
            // is removed before the new ones are added.
            var mgrs = propertiesListHolder.transform.GetComponentsInChildren<CardPropertyElementManager>(true);

            for(var i = 0; i < mgrs.Length; i++)
            {
                Destroy(mgrs[i].gameObject);
            }

            if (_keywordsRepository == null)
            {
                _keywordsRepository = new KeywordsRepository();
            }

            // A null result leaves the list empty. Otherwise each key and value pair becomes one
            // row with permanent timing.
            var keywords = _keywordsRepository.GetKeywordsForCard(id);

            if (keywords != null)
            {
                foreach (KeyValuePair<string, string> keyword in keywords)
                {
                    AddProperty(popup, keyword.Key, keyword.Value);
                }
            }
        }
        
        private void AddProperty(CardPropertyInfoPopup popup, PropertyData property)
        {
            // Property entries marked not visible are skipped. Other types show the name of the
            // buff's source in gold.
            if (property.Type == CardDataType.Property && !CardProperties.Get(0, property.Name).Visible)
            {
                return;
            }

            var text = property.Type == CardDataType.Property ? CardProperties.Get(0, property.Name).Description : "Buff from <b><#f3d85a><nobr>" + property.SourceName + "</nobr></color></b>";
            AddProperty(popup, property.Name, text, property.Timing);
        }
        
        private void AddProperty(CardPropertyInfoPopup popup, string name, string text, BuffTiming timing = BuffTiming.Permanent)
        {
            var ch = GameObject.Instantiate(this.propertyManagerPrefab);
            // Passing false keeps the row's local layout values instead of preserving its world
            // position under the new parent.
            ch.transform.SetParent(this.propertiesListHolder.transform, false);

            var img = ch.GetComponent<CardPropertyElementManager>();
            img.Init(popup, name, text, timing);
        }
    }
}
