/*
 * A popup that runs a web request while it is open and reports the outcome. Each Setup overload
 * stores the request, the results callback and the success action, plus either an error-click
 * handler or a fail action, and then hides the cancel button. Opening the popup starts Call. On a
 * result of ok, Call closes the popup and runs the callback and the success action. Otherwise it
 * shows InfoMessagePopup with the error, closes itself and runs the fail action. SetCancelButton
 * shows the cancel button, which acts through DoAction.
 */
using System;
using System.Collections;
using TMPro;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using com.belvaro;

public class WwwCallPopup : PopupBase
{
    public TextMeshProUGUI description;
    public ButtonWithTextMesh cancelButton;

    private Action _successAction;
    private Action _cancelAction;
    private Action _failAction;
    private BaseUIController _uiController;

    private JsonDelegate _resultsCallback;
    private Action<string> _errorPopupClick;


    private WwwCall _wwwCall;
    private WwwRun _wwwRun;


    /// <summary>
    /// In this overload, the error-click handler receives the raw response text when the error
    /// popup's button is pressed.
    /// </summary>
    public void Setup(BaseUIController uiController, WwwCall wwwCall, WwwRun wwwRun, JsonDelegate resultCallback, Action<string> errorPopupClick = null, string description = "", Action successAction = null)
    {
        _uiController = uiController;

        _wwwCall = wwwCall;
        _wwwRun = wwwRun;

        _resultsCallback = resultCallback;
        _errorPopupClick = errorPopupClick;

        // An empty description keeps whatever text the label already has.
        if (!string.IsNullOrEmpty(description))
        {
            SetDescription(description);
        }

        _successAction = successAction;

        CancelButtonStatus(false);
    }

    /// <summary>
    /// In this overload, the fail action runs right after the error popup is shown.
    /// </summary>
    public void Setup(BaseUIController uiController, WwwCall wwwCall, WwwRun wwwRun, JsonDelegate resultCallback, Action failAction = null, string description = "", Action successAction = null)
    {
        _uiController = uiController;

        _wwwCall = wwwCall;
        _wwwRun = wwwRun;

        _resultsCallback = resultCallback;
        _failAction = failAction;

        if (!string.IsNullOrEmpty(description))
        {
            SetDescription(description);
        }

        _successAction = successAction;

        CancelButtonStatus(false);
    }
    public void SetDescription(string text)
    {
        description.text = text;
    }

    public void SetCancelButton(string text, Action action, float delay = 0.0f)
    {
        cancelButton.SetText(text);
        _cancelAction = action;

        if (delay > 0.0f)
        {
            // Invoke calls the method named EnableCancelButton after delay seconds; with no delay
            // the button shows at once.
            Invoke("EnableCancelButton", delay);
        }
        else
        {
            CancelButtonStatus(true);
        }
    }

    private void CancelButtonStatus(bool status)
    {
        cancelButton.gameObject.SetActive(status);
    }

    public override void InitPopup()
    {
        PopupOpened();
    }

    public override void PopupOpened()
    {
        clickAllowed = true;
        StartCoroutine(Call());
    }

    public override void DoAction(string action)
    {
        // clickAllowed is set when the popup opens, so clicks before then are logged and ignored.
        if (!clickAllowed)
        {
            QualeniaLogger.LogWarning("[WwwCallPopup] [DoAction] clicking is not allowed yet");
            return;
        }

        switch (action.ToLower())
        {
            // Matching is case-insensitive through ToLower. Only buttonclick is handled, and it
            // runs the action given to SetCancelButton.
            case "buttonclick":
                _cancelAction();
                break;

            default:
                QualeniaLogger.LogWarning("[WwwCallPopup] [DoAction] Action '" + action + "' is not allowed");
                break;
        }
    }

    private IEnumerator Call()
    {
        yield return _wwwCall.RunWww(_wwwRun);

        QualeniaLogger.Log("[WwwCallPopup] www.text = " + _wwwRun.TextOrError);

        // The info popup is set up before the outcome is known. Its description is always replaced
        // below before it is shown, and its button closes it and passes the raw response text to
        // the error-click handler if one was set.
        var infoPopup = _uiController.popups.GetPopup("InfoMessagePopup") as InfoMessagePopup;
        infoPopup.SetDescription("Oops! An unknown error has occurred.");
        infoPopup.SetButtonText("OK");
        infoPopup.SetButtonAction(() => {
            _uiController.popups.Close(infoPopup);
            if (_errorPopupClick != null)
                _errorPopupClick(_wwwRun.TextOrError);
        });

        string errorMessage = "Error: ";

        if (_wwwRun.IsGood)
        {
            JObject jData = null;
            try
            {
                // Parsing reads Text, while the log and the error messages use TextOrError.
                jData = JsonConvert.DeserializeObject<JObject>(_wwwRun.Text);
            }
            catch (Exception ex)
            {
                errorMessage += ex.Message;
            }

            if (jData != null && jData["result"] != null)
            {
                if (jData["result"].ToString().ToLower() == "ok")
                {
                    // On ok, the popup closes before the callback and the success action run.
                    _uiController.popups.Close(this);
                    bool errorHappened = false;

                    if (_resultsCallback != null)
                    {
                        try
                        {
                            _resultsCallback(jData);
                        }
                        catch (Exception ex)
                        {
                            errorMessage += ex.Message;
                            Logger.LogWarning("Error executing _resultsCallback(jData), jData= \n" + jData);
                            Logger.LogWarning("Exception: " + ex.Message);
                            Logger.LogWarning("Stack trace: " + ex.StackTrace);
                            errorHappened = true;
                        }

                        if (!errorHappened && _successAction != null)
                        {
                            _successAction();
                        }
                    }
                    // A throwing callback falls through to the error popup, and because the result
                    // is ok, no server message is appended.
                    if (!errorHappened)
                    {
                        yield break;
                    }
                }
                if (jData["result"].ToString().ToLower() == "err")
                {
                    errorMessage += jData["message"].ToString();
                }

            }
        }
        else
        {
            errorMessage += _wwwRun.TextOrError;
        }

        infoPopup.SetDescription("Oops! An error has occurred. \n " + errorMessage);
        _uiController.popups.Show(infoPopup);
        _uiController.popups.Close(this);
        if (_failAction != null)
        {
            _failAction();
        }
    }
}
