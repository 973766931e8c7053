/*
 * Shows how long the player has waited in the arena queue and polls the server until a game is
 * found. Start launches two independent coroutines: one rewrites the elapsed-time label about
 * three times a second, and the other repeats the check call five seconds after each request
 * finishes. When a response carries a game, both loops stop and the game is handed to the online
 * play screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using qualenia.cardsystem;

public class ArenaWaitingScreenController : MonoBehaviour {
    [SerializeField] private Nav2Screen screen;
    [SerializeField] private WwwCallPopupV2 wwwPopup;
    [SerializeField] private Text queueTime;
    [SerializeField] private WwwCall checkGameCall;

    void Start() {
        InitTimer();
    }

    void InitTimer() {
        StartCoroutine(TimerRoutine());
        StartCoroutine(PollerRoutine());
    }

    IEnumerator TimerRoutine() {
        while (true) {
            // The cast happens before the modulo and the division, so 125.7 seconds since the
            // scene loaded gives 5 seconds and 2 minutes, shown as "02:05 In Queue".
            var secondsPast = (int)Time.timeSinceLevelLoad % 60;
            var minutesPast = (int)Time.timeSinceLevelLoad / 60;

            var timeText = $"{minutesPast:D2}:{secondsPast:D2} In Queue";

            if (queueTime.text != timeText) {
                queueTime.text = timeText;
            }

            yield return new WaitForSeconds(0.33f);
        }
    }

    IEnumerator PollerRoutine() {
        while (true) {
            var checkRun = new WwwRun(checkGameCall.Generate(null));
            wwwPopup.Show(
                checkGameCall,
                checkRun,
                jo => {
                    if (jo["game"] != null) {
                        OnGameFound(jo["game"]);
                    }
                }, null, true, null, true);
            yield return new WaitUntil(() => checkRun.IsDone);
            yield return new WaitForSeconds(5);
        }
    }

    void OnGameFound(Newtonsoft.Json.Linq.JToken game) {
        StopAllCoroutines();
        // The found game opens by its id on the online screen, which loads its moves.
        PlayOnlineManager.LoadGameId = game["gameid"].ToObject<int>();
        PlayOnlineManager.OpenPlayOnline(screen, gameObject.scene);
    }
}
