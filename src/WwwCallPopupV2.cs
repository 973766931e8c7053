/*
 * A waiting overlay for a web request. Show sets the title, the visibility and the cancel button,
 * then starts RunWww. RunWww waits for the reply and hides the overlay. It then either hands the
 * parsed JSON to onSuccess or shows the error in the info popup, with onError as that popup's
 * button action.
 */
using System;
using System.Collections;
using com.belvaro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using qualenia.Functional;

public class WwwCallPopupV2 : MonoBehaviour
{
    private QualeniaLog Log = QualeniaLogger.GetLog("wwgcallpopupv2");

    [SerializeField]
    private Text _title;
    [SerializeField]
    private Button _cancelButton;
    [SerializeField]
    private InfoPopupV2 _infoPopup;
    [SerializeField]
    private CanvasGroup _canvasGroup;

    public void Show(WwwCall wwwCall, WwwRun wwwRun, Action<JObject> onSuccess, string title = null, bool allowCancel = true, Action onError = null, bool silentMode = false)
    {
        _title.text = title ?? "Please wait";

        gameObject.SetActive(true);
        // Silent mode keeps the object active so the coroutine can run, but makes the overlay
        // transparent and lets clicks pass through it.
        SetPopupVisible(!silentMode);

        _cancelButton.gameObject.SetActive(allowCancel);

        StartCoroutine(RunWww(wwwCall, wwwRun, onSuccess, onError));
    }

    private static Exceptional<JObject> ParseResult(string text)
    {
        try
        {
            var jData = JsonConvert.DeserializeObject<JObject>(text);

            // Only a result of ok succeeds. A result of err raises the server message, any other
            // or missing result raises a generic parse error, and exceptions are returned rather
            // than thrown.
            if (jData["result"] != null && jData["result"].ToString().ToLower() == "ok")
            {
                return Exceptional.With(jData);
            }
            if (jData["result"] != null && jData["result"].ToString().ToLower() == "err")
            {
                return Exceptional<JObject>.Raise(new Exception(jData["message"].ToString()));
            }
            return Exceptional<JObject>.Raise(new Exception("Unable to parse result"));
        }
        catch (Exception ex)
        {
            return Exceptional<JObject>.Raise(ex);
        }
    }

    private IEnumerator RunWww(WwwCall wwwCall, WwwRun wwwRun, Action<JObject> onSuccess, Action onError)
    {
        Log.Log(wwwRun.Generator.url);
        yield return wwwCall.RunWww(wwwRun);
        Log.Log($"{wwwRun.Generator.url} IsGood? {wwwRun.IsGood} {wwwRun.TextOrError}");

        // The overlay is hidden before any outcome is handled. Calling Cancel while the request is
        // still pending deactivates the object, which in Unity stops its coroutines, so neither
        // callback runs.
        Cancel();

        if (!wwwRun.IsGood)
        {
            // A response code of -1 is reported as no internet connection.
            _infoPopup.Show("Error", wwwRun.ResponseCode == -1 ? "No internet connection" : wwwRun.TextOrError, "OK", onError);
            yield break;
        }

        var result = ParseResult(wwwRun.Text);
        if (result.IsException)
        {
            _infoPopup.Show("Error", result.Exception.Message, "OK", onError);
        }
        else
        {
            onSuccess(result.Value);
        }
    }

    private void SetPopupVisible(bool visible)
    {
        _canvasGroup.alpha = visible ? 1 : 0;
        _canvasGroup.interactable = visible;
        _canvasGroup.blocksRaycasts = visible;
    }

    public void Cancel()
    {
        gameObject.SetActive(false);
    }
}
