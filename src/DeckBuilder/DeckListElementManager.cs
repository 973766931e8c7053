/*
 * Fills one entry of a deck list with the deck name, the card count and a preview picture chosen
 * by the alignment of a given card. It also shows one icon for each alignment in the counts
 * dictionary. Icons are sized and ordered by the count given for each alignment. Clicks go out
 * through the OnClick and OnReset delegates that the owner assigns.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DeckBuilder
{
	public class DeckListElementManager : MonoBehaviour
	{
		[SerializeField] private RawImage cardSprite;
		[SerializeField] private GameObject goodIcon;
		[SerializeField] private GameObject evilIcon;
		[SerializeField] private GameObject sageIcon;
		[SerializeField] private GameObject wildIcon;
		[SerializeField] private Texture goodPreview;
		[SerializeField] private Texture evilPreview;
		[SerializeField] private Texture sagePreview;
		[SerializeField] private Texture wildPreview;
		[SerializeField] private Text deckName;
		[SerializeField] private Text cardsCount;
		[SerializeField] private GameObject ResetButton;
		[HideInInspector] public bool editable;
		/// <summary>
		/// Assigned by the owner; an unset handler is skipped on click.
		/// </summary>
		public Action OnClick;
		public Action OnReset;

		/// <summary>
		/// Scale for icons of alignments with 14 or fewer cards.
		/// </summary>
		private const float SmallIconModifier = 0.75f;

		public void Init(DeckBuilderData dbData, int count, EpicCardsShared.DbCard c, System.Collections.Generic.Dictionary<string, int> alignments)
		{			
			// Each known alignment picks its own preview texture and pivot height. A null card
			// hides the image, and an unknown alignment leaves the image as it was.
			if (c != null)
			{
				switch (c.alignment)
				{
					case "good":
					cardSprite.rectTransform.pivot = new Vector2(0.5f, 0.8f);
					cardSprite.texture = goodPreview;
						break;
					case "evil":
					cardSprite.rectTransform.pivot = new Vector2(0.5f, 0.9f);
					cardSprite.texture = evilPreview;
						break;
					case "sage":
					cardSprite.rectTransform.pivot = new Vector2(0.5f, 0.95f);
					cardSprite.texture = sagePreview;
						break;
					case "wild":
					cardSprite.rectTransform.pivot = new Vector2(0.5f, 0.6f);
					cardSprite.texture = wildPreview;
						break;
				}
			}
			else
			{
				cardSprite.enabled = false;
			}
			deckName.text = dbData.DeckName;
			cardsCount.text = count.ToString() + " cards";			
			// Sorted ascending by count, and each icon is moved to first sibling in turn, so the
			// largest count ends up first. For example, good 20 and evil 5 places evil first, then
			// moves good in front of it.
			var sortedAlignments = 
				from kvp in alignments
				orderby kvp.Value
				select kvp;
			foreach (var alignment in sortedAlignments)
            {
                switch (alignment.Key)
                {
					case "good":
				goodIcon.SetActive(true);
				// Counts above 14 give full size, e.g. 15 gives 1.0 and 14 gives 0.75.
				goodIcon.transform.localScale = Vector3.one * 
					((alignment.Value > 14) ? 1.0f : SmallIconModifier);
						goodIcon.transform.SetAsFirstSibling();
						break;

					case "evil":
				evilIcon.SetActive(true);
				evilIcon.transform.localScale = Vector3.one * 
					((alignment.Value > 14) ? 1.0f : SmallIconModifier);
						evilIcon.transform.SetAsFirstSibling();
						break;

					case "sage":
				sageIcon.SetActive(true);
				sageIcon.transform.localScale = Vector3.one * 
					((alignment.Value > 14) ? 1.0f : SmallIconModifier);
						sageIcon.transform.SetAsFirstSibling();
						break;

					case "wild":
				wildIcon.SetActive(true);
				wildIcon.transform.localScale = Vector3.one * 
					((alignment.Value > 14) ? 1.0f : SmallIconModifier);
						wildIcon.transform.SetAsFirstSibling();
						break;

            		default:
                		break;
                }			
			}
			// The reset button shows only if the owner set editable before calling Init.
			ResetButton.SetActive(editable);
		}

		public void OnSelectClick()
		{
			OnClick?.Invoke();
		}

		public void OnResetClick()
		{
			OnReset?.Invoke();
		}
	}
}
