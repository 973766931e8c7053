/*
 * Displays matchmaking progress while the game looks for an online opponent. The caller passes
 * matcher snapshots to UpdateStatus and the matching start time to UpdateTimers. The latest
 * snapshot is kept so that UpdateTimers can show its estimated wait. This popup activates the
 * cancel button only while polling, and only after AllowCancel has been called. DoAction closes
 * the popup on "cancel" once clicks are allowed.
 */
using System;
using com.belvaro;
using com.belvaro.matchmaking;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json.Linq;

public class ConnectToGamePopup : PopupBase {

    public TextMeshProUGUI statusText;
    public Button cancelButton;
    public TextMeshProUGUI errorText;

    public TextMeshProUGUI elapsedTimeText;
    public TextMeshProUGUI estimatedTimeText;

    private EpicMatcherData _matcherData;
    private bool _cancelAllowed;

    /// <summary>
    /// Clears the error line and withdraws cancel permission, so each opening starts with cancel
    /// hidden from polling updates until AllowCancel is called again.
    /// </summary>
    public override void InitPopup() {
        errorText.text = string.Empty;

        _cancelAllowed = false;
        PopupOpened();
    }

    public override void PopupOpened() {
        clickAllowed = true;
    }

    public void UpdateStatus(EpicMatcherData matcherData) {
        _matcherData = matcherData;
        // Matched hides the cancel button, while GameIsReady and Error leave its visibility
        // unchanged. Every status except Error also clears the error line.
        switch (_matcherData.Status) {
            case MatcherStatus.Polling:
                if (_cancelAllowed) {
                    cancelButton.gameObject.SetActive(true);
                }
                statusText.text = "Looking for opponent...";
                errorText.text = string.Empty;
                break;
            case MatcherStatus.Matched:
                cancelButton.gameObject.SetActive(false);
                statusText.text = "Opponent is found. Connecting...";
                errorText.text = string.Empty;
                break;
            case MatcherStatus.GameIsReady:
                statusText.text = "Connected!";
                errorText.text = string.Empty;
                break;
            case MatcherStatus.Error:
                statusText.text = "Error";
                errorText.text = _matcherData.ErrorMessage;
                break;
            default:
                QualeniaLogger.LogWarning("[ConnectToGamePopup] do not understand MatcherStatus '" + matcherData.Status + "'");
                break;
        }
    }

    public void UpdateTimers(float matchingStartedTime) {
        // The elapsed time is measured on the realtime clock, so matchingStartedTime has to be a
        // Time.realtimeSinceStartup value for the difference to make sense.
        elapsedTimeText.text = GetTimeInFormat(Time.realtimeSinceStartup - matchingStartedTime);
        // The estimate is written only when a snapshot exists and reports a positive time.
        // Otherwise the previous estimate text stays on screen.
        if (_matcherData != null && _matcherData.EstimatedTime > 0) {
            estimatedTimeText.text = GetTimeInFormat(_matcherData.EstimatedTime);
        }
    }

    public void AllowCancel() {
        _cancelAllowed = true;
    }

    public override void DoAction(string action) {

        if (!clickAllowed) {
            PlayOnlineManager.Instance.Logger.LogWarning("[ConnectToGamePopup] clicking is not allowed yet");
            return;
        }

        // Action names are compared in lower case, so "Cancel" and "CANCEL" both close the popup.
        switch (action.ToLower()) {
            case "cancel":
                popupsManager.Close(this, true);
                break;
            default:
                PlayOnlineManager.Instance.Logger.LogWarning("[ConnectToGamePopup] Action '" + action + "' is not allowed");
                break;
        }

    }

    /// <summary>
    /// Formats seconds as mm:ss and drops any fraction. For 125.7 seconds, minutes is 2 and seconds
    /// is 125 - 120 = 5, giving "02:05". Minutes are not capped, so 6000 seconds gives "100:00".
    /// </summary>
    private string GetTimeInFormat(float totalSeconds) {
        var minutes = Mathf.FloorToInt(totalSeconds / 60);
        var seconds = (int)totalSeconds - minutes * 60;
        var minutesFormatted = (minutes < 10 ? "0" : "") + minutes;
        var secondsFormatted = (seconds < 10 ? "0" : "") + seconds;
        return string.Format("{0}:{1}", minutesFormatted, secondsFormatted);
    }

}
