/*
 * Scene-wide singleton that drives the deck builder screen. It shows and fills the card pool, deck
 * list and card view panels and opens the menu, sort, name and stats popups. It also reflects the
 * deck manager's state: name, card count, validity and unsaved changes. Popups call back into it;
 * the sort popup, for example, sets DeckViewSort and then calls InitDeckCardsList. The chosen sort
 * order is kept in PlayerPrefs across sessions.
 */
using System.Collections.Generic;
using System.Text;
using com.belvaro;
using DG.Tweening;
using EpicCardsShared;
using EpicServerCore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using qualenia.cardsystem;

namespace DeckBuilder
{
	public class DeckBuilderUIController : MonoBehaviour
	{
		#region fields

		private static DeckBuilderUIController _instance;

		public DeckBuilderPanelsManager panels;
		public TextMeshProUGUI deckNameText;
		public TextMeshProUGUI cardsInDeckText;
		public GameObject cardsPoolDragPanel;
		public GameObject cardsDeckDragPanel;
		public Button backButton;
		public GameObject deckNotValidIcon;
		public CanvasGroup deckNotValidGlow;

		private string _deckViewSort;

		public Nav2Screen screen;

		[Header("Popups")]
		public DeckNamePopup deckNamePopup;
		public DeckStatsPopup deckStatsPopup;
		public DeckBuilderMenuPopup deckBuilderMenuPopup;
		public DeckBuilderSortPopup deckBuilderSortPopup;
		public CardPropertyInfoPopup cardPropertyInfoPopup;
		public InfoPopupV2 infoPopup;
		public WwwCallPopupV2 wwwCallPopup;

		#endregion

		#region properties

		/// <summary>
		/// Found with FindObjectOfType on first access and cached; it stays null while no instance
		/// is in the scene.
		/// </summary>
		public static DeckBuilderUIController Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<DeckBuilderUIController>();
				}

				return _instance;
			}
		}

		/// <summary>
		/// Sort order for the deck list, loaded from PlayerPrefs on first read. The setter turns an
		/// empty value into "default", so the getter never returns an empty string.
		/// </summary>
		public string DeckViewSort
		{
			get
			{
				if (string.IsNullOrEmpty(_deckViewSort))
				{
					if (!PlayerPrefs.HasKey("settings.deck_view_soft"))
					{
						// Goes through the setter, which stores "default" and writes it to
						// PlayerPrefs.
						DeckViewSort = string.Empty;
					}
					else
					{
						DeckViewSort = PlayerPrefs.GetString("settings.deck_view_soft");
					}
				}

				return _deckViewSort;
			}

			set
			{
				_deckViewSort = value;
				if (string.IsNullOrEmpty(_deckViewSort))
				{
					_deckViewSort = "default";
				}

				PlayerPrefs.SetString("settings.deck_view_soft", _deckViewSort);
			}
		}
		#endregion

		#region Methods

		public void BackClick()
		{
			// Unsaved changes ask for confirmation first; Exit is passed in as the confirm
			// callback, while "Back" only closes the popup.
			if (!DeckBuilderManager.Instance.DeckChanged)
			{
				Exit();
			}
			else
			{
				var popup = infoPopup;
				popup.Show(
					string.Empty,
					"Your latest changes to this deck are not saved.\n\nExit anyway?",
					"Exit", Exit, "Back", () =>
					{
						popup.Close();
					}
				);
			}
		}

		public void Exit()
		{
			// Pops this screen from the navigation stack.
			screen.NavManager.PopScreen(null);
		}

		public void MenuClick()
		{
			deckBuilderMenuPopup.ShowInstantly();
		}
		public void SortClick()
		{
			deckBuilderSortPopup.ShowInstantly();
		}

		public void DeckNameClick()
		{
			deckNamePopup.ShowInstantly();
		}

		public void DeckCounterClick()
		{
			deckStatsPopup.ShowInstantly();
			// The stats lines are rebuilt on every open, so they match the deck as it is now.
			deckStatsPopup.InitPopup();
		}

		public void ShowCardsPoolList(List<DbCard> cards)
		{
			panels.cardsListPoolPanelManager.gameObject.SetActive(true);
			panels.cardsListPoolPanelManager.ShowCardsList(cards, false);
		}

		public void ShowFilterForm()
		{
			panels.cardsListPoolPanelManager.gameObject.SetActive(false);
		}

		public void ShowDeckCardsList()
		{
			panels.cardViewPanelManager.HideInstantly();
			panels.cardsInDeckPanelManager.gameObject.SetActive(true);
		}

		/// <summary>
		/// Also called by the sort popup after a sort change. It hides the card view and refreshes
		/// the name and count, then rebuilds the list from the manager's cards.
		/// </summary>
		public void InitDeckCardsList()
		{
			QualeniaLogger.Log("[ShowDeckCardsList] DeckBuilderManager.Instance.CardsInDeck count = " + DeckBuilderManager.Instance.CardsInDeck.Count);
			panels.cardsInDeckPanelManager.gameObject.SetActive(true);
			panels.cardViewPanelManager.gameObject.SetActive(false);
			deckNameText.text = DeckBuilderManager.Instance.GetDeckName();
			UpdateDeckCardsQuantity();
			panels.cardsInDeckPanelManager.InitCardsList(DeckBuilderManager.Instance.CardsInDeck);
		}

		public void UpdateDeckCardsQuantity()
		{
			cardsInDeckText.text = DeckBuilderManager.Instance.GetTotalCardsInDeck().ToString();
		}

		public void ShowCardPanel(DbCard card)
		{
			panels.cardViewPanelManager.ShowCard(cardPropertyInfoPopup, card);
		}

		public void SetCardsPoolPanelMode(CardsListPanelMode mode)
		{
			panels.cardsListPoolPanelManager.SetMode(mode);
		}

        /// <summary>
        /// Toggles the pool and deck drag panels together.
        /// </summary>
        public void DragMode(bool status)
        {
            cardsPoolDragPanel.SetActive(status);
            cardsDeckDragPanel.SetActive(status);
        }

		public void SetDeckValidStatus(bool isValid)
		{
			deckNotValidIcon.SetActive(!isValid);
		}

		public void SetBackButtonStatus(bool status)
		{
			backButton.interactable = status;
		}

		/// <summary>
		/// An asterisk after the deck name marks unsaved changes; status and saveButtonTitle only
		/// affect the menu popup's save button.
		/// </summary>
		public void SetDeckSavedStatus(bool isSaved, bool status, string saveButtonTitle)
		{
			if (isSaved)
			{
				deckNameText.text = DeckBuilderManager.Instance.GetDeckName();
			}
			else
			{
				deckNameText.text = DeckBuilderManager.Instance.GetDeckName() + "*";
			}

			deckBuilderMenuPopup.SetSaveDeckButtonStatus(status, saveButtonTitle);
		}

		public void ShowValidationResultPopup()
		{
			// A valid deck only hides the invalid icon. An invalid one gets an info popup that
			// lists each error on its own line.
			DeckValidationResult validationResult = DeckBuilderManager.Instance.IsDeckCorrect();
			QualeniaLogger.Log("[ShowValidationResultPopup] validationResult.Ok = " + validationResult.Ok);
			if (validationResult.Ok)
			{
				SetDeckValidStatus(validationResult.Ok);
				return;
			}

			var errorsBuilder = new StringBuilder();
			foreach (string error in validationResult.Errors)
			{
				errorsBuilder.AppendLine(error);
			}

			var popup = infoPopup;
			popup.Show(
				string.Empty,
				"You will not be able to play this deck in Constructed." +
				$"\n\nProblem(s):\n{errorsBuilder}",
				"OK", popup.Close
			);
		}

		#endregion

		private void Start()
		{
			// Pulses the invalid-deck glow: it fades to 0.2 alpha over 0.75 seconds and back, and
			// -1 loops with Yoyo repeats this without end.
			deckNotValidGlow.DOFade(0.2f, 0.75f).SetLoops(-1, LoopType.Yoyo);
		}
	}
}
