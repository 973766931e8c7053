/*
 * Sends an asynchronous challenge to a named opponent. Each public Start method first rejects a
 * blank name, then StartChallenge picks the deck id for the game type: 0 for draft and random, a
 * popup choice for beginner, or a deck slot for constructed. SendChallengeRequest then posts the
 * form through a web call shown in a progress popup. After success the typed name is saved to
 * PlayerPrefs, so Start can refill it later.
 */
using DeckBuilder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using TMPro;
using com.belvaro;
using qualenia.cardsystem;

public class ChallengeManager : MonoBehaviour {

  [SerializeField]
  private Nav2Screen screen;
  [SerializeField]
  private TMP_InputField oppNameInput;
  [SerializeField]
  private WwwCall startChallengeCall;
  [SerializeField]
  private BeginnerDeckSelectPopup beginnerPopup;
  [SerializeField]
  private InfoPopupV2 infoPopup;
  [SerializeField]
  private WwwCallPopupV2 wwwPopup;

  private QualeniaLog logger = QualeniaLogger.GetLog("Challenge");

  /// <summary>
  /// Restores the opponent name saved by the last successful request.
  /// </summary>
  private void Start() {
    if (PlayerPrefs.HasKey("PlayOnline.ChallengeOppName")) {
      oppNameInput.text = PlayerPrefs.GetString("PlayOnline.ChallengeOppName");
    }
  }

  /// <summary>
  /// Names that are only whitespace count as empty, e.g. "   " trims to length 0 and shows the info
  /// popup.
  /// </summary>
  private bool IsOppNameValid() {
    if (oppNameInput.text.Trim().Length == 0) {
      infoPopup.Show(string.Empty, "Please, type in a player's name to challenge.", "OK", null, null, null);
      return false;
    }
    return true;
  }

  private void StartChallenge(GameTiming gameTiming, OnlineGameType gameType) {
    if (gameType == OnlineGameType.DarkDraft || gameType == OnlineGameType.Random30) {
      SendChallengeRequest(oppNameInput.text, 0, gameTiming, gameType);
    } else if (gameType == OnlineGameType.Beginner) {
      // The request is sent only from the popup callback, after the player picks a beginner deck
      // id.
      beginnerPopup.Show((id) => {
        SendChallengeRequest(oppNameInput.text, id, gameTiming, gameType);
      });
    } else if (gameType == OnlineGameType.Constructed) {
      ListDecksV2.SelectDeck(screen, (db) => {
        SendChallengeRequest(oppNameInput.text, db.SlotNumber, gameTiming, gameType);
      });
    } else {
      QualeniaLogger.LogWarning("[StartChallenge] Game type {0} is NOT supported", gameType);
    }
  }

  private void SendChallengeRequest(string oppName, int deckId, GameTiming gameTiming, OnlineGameType gameType) {
    logger.Log("[SendChallengeRequest] oppName = " + oppName + " | deckId = " + deckId + " | gameTiming = " + gameTiming + " | gameType = " + gameType);

    WWWForm form = new WWWForm();
    form.AddField("opponent", oppName.Trim());
    // The game type is lower-cased into a hand-built JSON string, e.g. Random30 gives
    // {"gametype":"random30"}.
    form.AddField("mmdata", "{\"gametype\":\"" + gameType.ToString().ToLower() + "\"}");
    form.AddField("playerdata", " ");
    form.AddField("deckslotid", deckId);

    var www = new WwwRun(startChallengeCall.Generate(form.data));
    wwwPopup.Show(startChallengeCall, www, ChallengeRequestSent, "Sending request...");
  }

  /// <summary>
  /// The name is saved and the screen popped inside the confirmation popup's callback, not when
  /// this method runs.
  /// </summary>
  private void ChallengeRequestSent(JObject result) {
    infoPopup.Show(string.Empty, "Your request is sent!\nPlease, wait for opponent response.", "OK", () => {
      PlayerPrefs.SetString("PlayOnline.ChallengeOppName", oppNameInput.text);

      screen.PopScreen();
    });
  }

  public void StartBeginner() {
    if (IsOppNameValid()) {
      StartChallenge(GameTiming.Async, OnlineGameType.Beginner);
    }
  }

  public void StartConstructed() {
    if (IsOppNameValid()) {
      StartChallenge(GameTiming.Async, OnlineGameType.Constructed);
    }
  }
  public void StartRandom30() {
    if (IsOppNameValid()) {
      StartChallenge(GameTiming.Async, OnlineGameType.Random30);
    }
  }
  public void StartDraft() {
    if (IsOppNameValid()) {
      StartChallenge(GameTiming.Async, OnlineGameType.DarkDraft);
    }
  }
}
