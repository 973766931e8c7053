/*
 * Fills one card entry of the deck builder list from a DbCard and turns sideways swipes on it into
 * a dragged copy of the card. Init sets the art, name, alignment sprites, cost sprite,
 * owned-expansion tint and stat labels on the main view and on the optional front and back stacked
 * copies. It then dims and locks the entry if it is disabled. Drag events go to the parent
 * ScrollRect unless a swipe in the panel's direction starts a drag card, which OnDrag then moves
 * and OnEndDrag hands to the panel manager or cancels.
 */
using com.belvaro;
using Epic.CardData;
using EpicCardsShared;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DeckBuilder {
    public class CardListElementManager : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

        public CanvasGroup canvasGroup;
        public RawImage cardSprite;
        public TextMeshProUGUI cardName;
        public TextMeshValueManagerUI cardOffenseValue;
        public TextMeshValueManagerUI cardDefenseValue;

        /// <summary>
        /// The front and back copies are optional; every use below checks them for null, so an
        /// entry without a stack layout still works.
        /// </summary>
        [Header("Multiple Cards")]
        
        [Header("Front")]
        [SerializeField] private GameObject frontCard;
        [SerializeField] private RawImage frontCardImage;
        [SerializeField] private Image frontAlignmentHeader;
        [SerializeField] private TextMeshProUGUI frontCardName;
        [SerializeField] private Image frontCostImage;
        [SerializeField] private Image frontAlignmentIcon;
        
        [Header("Back")]
        [SerializeField] private GameObject backCard;
        [SerializeField] private RawImage backCardImage;
        [SerializeField] private Image backAlignmentHeader;
        [SerializeField] private TextMeshProUGUI backCardName;
        [SerializeField] private Image backCostImage;
        [SerializeField] private Image backAlignmentIcon;
        
        [Header("Cost")]
        [SerializeField] private Image costImage;
        [SerializeField] private Sprite goldIcon;
        [SerializeField] private Sprite silverIcon;
        
        [Header("Alignment")]
        [SerializeField] private Image aligmentHeader;
        [SerializeField] private Image alignmentImage;
        
        
        [SerializeField] private Sprite goodHeaderSprite;
        [SerializeField] private Sprite evilHeaderSprite;
        [SerializeField] private Sprite sageHeaderSprite;
        [SerializeField] private Sprite wildHeaderSprite;
        
        [SerializeField] private Sprite goodIconSprite;
        [SerializeField] private Sprite evilIconSprite;
        [SerializeField] private Sprite sageIconSprite;
        [SerializeField] private Sprite wildIconSprite;
        
        [Header("Purchase specific")]
        [SerializeField] private MaskableGraphic[] targets;
        [SerializeField] private Color notOwnColor;
        
        [HideInInspector]
        public DbCard card;

        public ScrollRect scrollRect;
        public RectTransform dragCardHolder;
        public UnityEventWithCardListElement clickEvent;

        private DeckBuilderCardsPanelManager _panelManager;
        private Vector2 _dragStartPosition;
        private DeckBuilderDragCardManager _dragCard;
        /// <summary>
        /// Stored by Init and read again by SetScrollStatus to pick the alpha it restores, so Init
        /// must run first.
        /// </summary>
        private bool _enabled;

        public void Init(DeckBuilderCardsPanelManager panel, DbCard c, bool enabled = true) {
            _panelManager = panel;
            _enabled = enabled;
            card = c;

            // One face texture is shared by the main image and both stacked copies.
            var cardFace = ArtResources.Instance.GetCardFace(card.stringId);
            cardSprite.texture = cardFace;
            if (backCardImage != null) {
                backCardImage.texture = cardFace;
            }

            if (frontCardImage != null) {
                frontCardImage.texture = cardFace;
            }
            
            cardName.text = card.name;

            if (backCardName != null) {
                backCardName.text = card.name;
            }

            if (frontCardName != null) {
                frontCardName.text = card.name;
            }
            
            // Starts as the good sprites, so an unknown alignment is drawn as good after the
            // warning below.
            Sprite headerSprite = goodHeaderSprite;
            Sprite iconSprite = goodIconSprite;
            switch (c.alignment) {
                case AlignmentNames.GOOD:
                    headerSprite = goodHeaderSprite;
                    iconSprite = goodIconSprite;
                    break;
                case AlignmentNames.EVIL:
                    headerSprite = evilHeaderSprite;
                    iconSprite = evilIconSprite;
                    break;
                case AlignmentNames.SAGE:
                    headerSprite = sageHeaderSprite;
                    iconSprite = sageIconSprite;
                    break;
                case AlignmentNames.WILD:
                    headerSprite = wildHeaderSprite;
                    iconSprite = wildIconSprite;
                    break;
                default:
                    QualeniaLogger.LogWarning("Unknown alignment");
                    break;
            }
            
            aligmentHeader.sprite = headerSprite;
            alignmentImage.sprite = iconSprite;

            // A copy gets the header and icon only when both of its images are assigned.
            if (backAlignmentHeader != null && backAlignmentIcon != null) {
                backAlignmentHeader.sprite = headerSprite;
                backAlignmentIcon.sprite = iconSprite;
            }

            if (frontAlignmentHeader != null && frontAlignmentIcon != null) {
                frontAlignmentHeader.sprite = headerSprite;
                frontAlignmentIcon.sprite = iconSprite;
            }

            // A cost of zero shows the silver icon; any other value shows gold.
            var cost = card.cost == 0 ? silverIcon : goldIcon;
            if (costImage != null) {
                costImage.sprite = cost;
            }

            if (backCostImage != null) {
                backCostImage.sprite = cost;
            }

            if (frontCostImage != null) {
                frontCostImage.sprite = cost;
            }
            
            //purchases related logic
            var ownedPurchases = Purchases.LoadPurchases();
            // The parse ignores case but throws if the expansion string names no PurchaseEnum
            // value, and then the stats and the enabled state below are not applied.
            var cardExpansion = (PurchaseEnum) System.Enum.Parse(typeof(PurchaseEnum), card.expansion, true);
            var own = ownedPurchases.Count > 0 && ownedPurchases.Contains(cardExpansion);
            
            for (int i = 0; i < targets.Length; i++) {
                targets[i].color = own ? Color.white : notOwnColor;
            }
            
            if (cardOffenseValue != null) {
                // A stat is shown only when it has a value and the card is not an event; event
                // cards hide both labels.
                if (card.offense != null && card.type != CardTypes.EVENT) {
                    cardOffenseValue.Show(card.offense.ToString());
                } else {
                    cardOffenseValue.Hide();
                }
            }
            
            if (cardDefenseValue != null) {
                if (card.defense != null && card.type != CardTypes.EVENT) {
                    cardDefenseValue.Show(card.defense.ToString());
                } else {
                    cardDefenseValue.Hide();
                }
            }

            // Both branches set alpha and interactable, so calling Init again on the same entry
            // switches it either way.
            if (!_enabled) {
                canvasGroup.alpha = 0.25f;
                canvasGroup.interactable = false;
            } else {
                canvasGroup.alpha = 1;
                canvasGroup.interactable = true;
            }
        }

        /// <summary>
        /// Hiding only zeroes alpha and leaves interactable as it was; showing again restores full
        /// alpha, or 0.25 for a disabled entry.
        /// </summary>
        public void SetScrollStatus(bool viewable) {
            if (!viewable) {
                canvasGroup.alpha = 0;
            } else {
                if (!_enabled) {
                    canvasGroup.alpha = 0.25f;
                } else {
                    canvasGroup.alpha = 1;
                }
            }
        }

        public void OnClick() {
            clickEvent.Invoke(this);
        }

        /// <summary>
        /// The back copy shows from two cards and the front copy from three. For example, a count
        /// of 2 shows only the back copy.
        /// </summary>
        public void UpdateCardCountVisual(int count) {
            if (frontCard == null || backCard == null) {
                return;
            }

            frontCard.SetActive(count > 2);
            backCard.SetActive(count > 1);
        }
        
        public void OnBeginDrag(PointerEventData eventData) {
            // The press position is kept to measure every later move of this gesture against it.
            _dragStartPosition = eventData.position;
            scrollRect.OnBeginDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData) {
            // Once a drag card exists, each later move drives it and the list no longer scrolls.
            if (_dragCard != null) {
                _dragCard.SetPosition(eventData, scrollRect);
                return;
            }

            // Any event more than 200 pixels above or below the press point scrolls, before the
            // drag card checks are made.
            if (Mathf.Abs(_dragStartPosition.y - eventData.position.y) > 200) {
                scrollRect.OnDrag(eventData);
                return;
            }

            // In the pool panel a drag card starts when the gesture is over 100 pixels and moves
            // right by more than its vertical travel plus 50. For example, a move of 160 right and
            // 60 down passes, since 160 is more than 110.
            if (Mathf.Abs(_dragStartPosition.magnitude - eventData.position.magnitude) > 100
                && _panelManager.panelType == PanelType.pool) {
                if (eventData.position.x - _dragStartPosition.x > Mathf.Abs(_dragStartPosition.y - eventData.position.y) + 50) {
                    if (_dragCard == null) {
                        DeckBuilderUIController.Instance.DragMode(true);
                        CreateDragCard();
                    }

                    return;
                }
            }
            
            // The 100 test compares the distances of both points from the screen origin, not the
            // length of the move. The deck panel mirrors the pool rule: a move of 160 left and 60
            // up passes, since 160 is more than 110.
            if (Mathf.Abs(_dragStartPosition.magnitude - eventData.position.magnitude) > 100
                && _panelManager.panelType == PanelType.deck) {
                if (_dragStartPosition.x - eventData.position.x > Mathf.Abs(_dragStartPosition.y - eventData.position.y) + 50) {
                    if (_dragCard == null) {
                        DeckBuilderUIController.Instance.DragMode(true);
                        CreateDragCard();
                    }

                    return;
                }
            }

            // Any move that does not start a drag card falls through to scrolling.
            scrollRect.OnDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData) {
            QualeniaLogger.Log($"[OnEndDrag] {gameObject.name} | {eventData.position}");
            if (_dragCard != null) {
                // ScreenPointToLocalPointInRectangle returns false when the release point cannot
                // be projected onto the holder's plane, and in that case the drag card is
                // cancelled.
                var pointerDropSuccess = RectTransformUtility.ScreenPointToLocalPointInRectangle(dragCardHolder, eventData.position,
                        eventData.pressEventCamera, out var localPoint);
                if (pointerDropSuccess == false) {
                    _dragCard.Cancel(this);
                } else {
                    // Otherwise the panel manager handles the drop and receives a callback that
                    // cancels the drag card for this entry.
                    _panelManager.OnCardDropped(eventData, _dragCard, card, () => {
                        _dragCard.Cancel(this);
                    });
                }

                // The reference is cleared and drag mode ended right after the handoff, so the
                // next gesture starts without a drag card.
                _dragCard = null;
                DeckBuilderUIController.Instance.DragMode(false);
            }
            // The scroll view always gets the end event, matching the OnBeginDrag it received.
            scrollRect.OnEndDrag(eventData);
        }

        private void CreateDragCard() {
            // The drag card comes from the pool as a child of dragCardHolder and is placed at this
            // entry's world position.
            var newCard = PoolingSystem.Instance.InstantiateAPS("DeckBuilderDragCard", Vector3.zero, Quaternion.identity, dragCardHolder.gameObject);
            _dragCard = newCard.GetComponent<DeckBuilderDragCardManager>();
            _dragCard.Init(card, dragCardHolder);
            _dragCard.transform.position = transform.position;
        }
    }
}
