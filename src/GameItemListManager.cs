/*
 * Fills one row of the online games list from a ListGameItem: opponent name, type label and tile
 * sprite, health values, the won or lost overlay, and turn icons. The row's button is wired
 * according to which identifier is positive, checked in the order game, draft, queue, challenge.
 * An item carrying several ids is handled by the first match. Each branch routes the click to a
 * different PlayOnlineManager method, and a row with none of these ids only logs a warning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.belvaro;
using UnityEngine;
using UnityEngine.UI;

public class GameItemListManager : MonoBehaviour {

	[SerializeField] private Image tileImage;
	[SerializeField] private Text oppName;
	[SerializeField] private Text gameType;

	[SerializeField] private TextMeshValueManagerUI myHealth;
	[SerializeField] private TextMeshValueManagerUI oppHealth;
	
	[Header("Your Turn")]
	[SerializeField] private GameObject yourTurn;
	[SerializeField] private GameObject yourRealtime;
	[Header("Opp Turn")]
	[SerializeField] private GameObject oppTurn;
	[SerializeField] private GameObject oppRealtime;
	[Header("Complete")]
	[SerializeField] private Color colorWon;
	[SerializeField] private GameObject overlayWon;
	[SerializeField] private Color colorLost;
	[SerializeField] private GameObject overlayLost;
	
	[Header("Sprites")]
	[SerializeField] private Sprite beginnerSprite;
	[SerializeField] private Sprite random30Sprite;
	[SerializeField] private Sprite draftGameSprite;
	[SerializeField] private Sprite draftPortionSprite;
	[SerializeField] private Sprite constructedSprite;

	public Button button;

	public void Init(ListGameItem gameItem, bool gameEnded) {
		
		// Timing is compared as text, ignoring case, against the name of GameTiming.RealTime.
		bool realtime = string.Equals(gameItem.Timing, GameTiming.RealTime.ToString(), StringComparison.OrdinalIgnoreCase);
		
		// An empty or null name leaves the row's existing opponent text in place.
		if (!string.IsNullOrEmpty(gameItem.OppName)) {
			oppName.text = gameItem.OppName.ToUpper();
		}
		switch (gameItem.GameType) {
			case OnlineGameType.Beginner:
				gameType.text = "Beginner";
				tileImage.sprite = beginnerSprite;
				break;
			case OnlineGameType.Constructed:
				gameType.text = "Constructed";
				tileImage.sprite = constructedSprite;
				break;
			case OnlineGameType.DarkDraft:
				gameType.text = "Dark Draft";
				// Dark draft rows with a positive DraftId use the portion sprite. All other dark
				// draft rows use the full draft sprite.
				tileImage.sprite = gameItem.DraftId > 0 ? draftPortionSprite : draftGameSprite;
				break;
			case OnlineGameType.Random30:
				gameType.text = "Random 30";
				tileImage.sprite = random30Sprite;
				break;
		}

		// Both health labels start hidden and are shown only when the item carries a value.
		myHealth.Hide();
		oppHealth.Hide();

		// Ended games get a tint and a won or lost overlay. The turn icons below are skipped for
		// them.
		if (gameEnded) {
			overlayWon.SetActive(gameItem.Won);
			overlayLost.SetActive(!gameItem.Won);
			tileImage.color = gameItem.Won ? colorWon : colorLost;
		}

		if (gameItem.MyHealth.HasValue) {
			myHealth.Show(gameItem.MyHealth.ToString());
		}

		if (gameItem.OppHealth.HasValue) {
			oppHealth.Show(gameItem.OppHealth.ToString());
		}
		
		if (gameItem.GameId > 0) {
			if (!gameEnded) {
				//set timer icon
				if (gameItem.ActionNeeded) {
					yourTurn.SetActive(true);
					yourRealtime.SetActive(realtime);
				} else {
					oppTurn.SetActive(true);
					oppRealtime.SetActive(realtime);
				}
			}
			
			// AddListener adds to any listeners already on the button, so each row has to be
			// initialised only once.
			button.onClick.AddListener(() => { PlayOnlineManager.Instance.GameSelected(gameItem.GameId); });
		} else if (gameItem.DraftId > 0) {
			// A draft row shows the same turn icons as a game row but hands the whole item to
			// DraftSelected.
			if (!gameEnded) {
				//set timer icon
				if (gameItem.ActionNeeded) {
					yourTurn.SetActive(true);
					yourRealtime.SetActive(realtime);
				} else {
					oppTurn.SetActive(true);
					oppRealtime.SetActive(realtime);
				}
			}
			
			button.onClick.AddListener(() => { PlayOnlineManager.Instance.DraftSelected(gameItem); });
		} else if(gameItem.QueueId > 0) {
			//set timer icon
			oppName.text = "In Queue";
			// A queue row replaces the opponent name and shows only the realtime marker, without a
			// turn icon.
			yourRealtime.SetActive(realtime);
			
			button.onClick.AddListener(() => { PlayOnlineManager.Instance.QueueItemSelected(gameItem); });
		} else if (gameItem.ChallengeId > 0) {
			// A challenge the player must answer is clickable. A challenge waiting on the opponent
			// gets a disabled button.
			if (gameItem.ActionNeeded) {
				button.onClick.AddListener(() => { PlayOnlineManager.Instance.ChallengeSelected(gameItem); });
			} else {
				button.interactable = false;
			}
			// Appends to the type label, e.g. "Constructed Challenge".
			gameType.text += " Challenge";
		} else {
			QualeniaLogger.LogWarning("Button is not inited!");
		}
	}


}
