/*
 * Card object on the draft board, keyed by a card id. Setup installs the given event handlers on
 * the FlexEventTrigger, sets the glow prefab, and shows the help button only when a help action is
 * given. SetCardId also renames the object and sets its face texture.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using qualenia.cardsystem;

namespace epic.darkdraft {
    public class DraftViewCard : MonoBehaviour {
        public string CardId { get; private set; }

        [SerializeField]
        private PrefabManager highlightPrefabManager;

        [SerializeField]
        private Button helpButton;

        void HighlightOn(GameObject glowPrefab) {
            highlightPrefabManager.SetPrefab(glowPrefab);
        }

        void HighlightOff() {
            highlightPrefabManager.Destroy();
        }

        public void Setup(IEnumerable<IFlexHandler> handlers, GameObject glow, Action help = null) {
            GetComponent<FlexEventTrigger>().triggersV2 = handlers.ToArray();
            highlightPrefabManager.SetPrefab(glow);
            if (help == null) {
                helpButton.gameObject.SetActive(false);
            }
            else {
                helpButton.gameObject.SetActive(true);
                FlexEvents.SetAction(helpButton.onClick, help);
            }
        }

        public void SetCardId(string cardid) {
            CardId = cardid;
            // The zoom view finds and copies cards by this object name, so it must match CardId.
            gameObject.name = CardId;
            GetComponent<Renderer>().materials[0].mainTexture = ArtResources.Instance.GetCardFace(CardId);
        }
    }


    
}
