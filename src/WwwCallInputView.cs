/*
 * Runs a web request as an input mode while a waiting view is shown. GetInputMode wraps the
 * arguments in a WwwCallInput whose activate step sets the description, shows the view and starts
 * the Call coroutine on it. Call waits for the request and parses the reply as JSON. On a result
 * of ok it runs the results callback and then the success action, and every other outcome builds
 * an error message that is passed to errorAction. Each path pops the input mode stack once.
 */
using System;
using System.Collections;
using com.belvaro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using qualenia.cardsystem;
using InputModes = qualenia.cardsystem.InputModes;

public class WwwCallInputView : MonoBehaviour
{
    /// <summary> Reference to the InputModeBehaviour so we can push our input modes on the stack. </summary>
    public InputModeBehaviour inputModes;
    public TextMeshProUGUI description;

    public IQualeniaInputMode GetInputMode(string description, WwwCall wwwCall, WwwRun wwwRun, JsonDelegate resultsCallback, Action successAction, Action<string> errorAction)
    {
        return new WwwCallInput(this, Call, description, wwwCall, wwwRun, resultsCallback, successAction, errorAction).GetInputMode();
    }

    private IEnumerator Call(WwwCall wwwCall, WwwRun wwwRun, JsonDelegate resultsCallback, Action successAction, Action<string> errorAction)
    {
        yield return wwwCall.RunWww(wwwRun);

        QualeniaLogger.Log("[WwwCallInput] www.text = " + wwwRun.TextOrError);
        string errorMessage = "Error: ";

        if (wwwRun.IsGood)
        {
            JObject jData = null;
            try
            {
                // A parse failure leaves jData null and appends the exception message, so control
                // falls to the common error path.
                jData = JsonConvert.DeserializeObject<JObject>(wwwRun.TextOrError);
            }
            catch (Exception ex)
            {
                errorMessage += ex.Message;
            }

            if (jData != null && jData["result"] != null)
            {
                if (jData["result"].ToString().ToLower() == "ok")
                {
                    bool errorHappened = false;

                    if (resultsCallback != null)
                    {
                        try
                        {
                            resultsCallback(jData);
                            // Pop comes after the callback inside the try, so a throwing callback
                            // skips it here and the pop at the end of the method runs instead.
                            inputModes.Pop();
                        }
                        catch (Exception ex)
                        {
                            errorMessage += ex.Message;
                            QualeniaLogger.LogWarning("Error executing _resultsCallback(jData), jData= \n" + jData);
                            QualeniaLogger.LogWarning("Exception: " + ex.Message);
                            QualeniaLogger.LogWarning("Stack trace: " + ex.StackTrace);
                            errorHappened = true;
                        }

                        if (!errorHappened && successAction != null)
                        {
                            successAction();
                        }
                    }
                    else
                    {
                        inputModes.Pop();
                    }
                    // A failed callback falls through, and because the result is ok rather than
                    // err, no server message is added.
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
            errorMessage += wwwRun.TextOrError;
        }

        // On this shared error path, a reply that parsed but has no result, or a result other than
        // ok or err, leaves errorMessage as just "Error: ".
        inputModes.Pop();
        if (errorAction != null)
        {
            errorAction(errorMessage);
        }
        yield break;
    }
}

/// <summary>
/// Holds the arguments of one request until its input mode is activated. The coroutine to run
/// arrives as a delegate, which lets the view supply its own Call.
/// </summary>
internal class WwwCallInput
{
    private WwwCallInputView view;
    private WwwCoroutineDelegate callCoroutine;
    public delegate IEnumerator WwwCoroutineDelegate(WwwCall wwwCall, WwwRun wwwRun, JsonDelegate resultsCallback, Action successAction, Action<string> errorAction);

    private WwwCall wwwCall;
    private WwwRun wwwRun;
    private Action successAction;
    private Action<string> errorAction;
    private JsonDelegate resultsCallback;
    private string description;

    public WwwCallInput(WwwCallInputView view, WwwCoroutineDelegate callCoroutine, string description, WwwCall wwwCall, WwwRun wwwRun, JsonDelegate resultsCallback, Action successAction = null, Action<string> errorAction = null)
    {
        this.view = view;
        this.callCoroutine = callCoroutine;
        this.description = description;
        this.wwwCall = wwwCall;
        this.wwwRun = wwwRun;
        this.resultsCallback = resultsCallback;
        this.successAction = successAction;
        this.errorAction = errorAction;
    }

    private void Activate()
    {
        view.description.text = description;
        view.gameObject.SetActive(true);
        view.StartCoroutine(callCoroutine(wwwCall, wwwRun, resultsCallback, successAction, errorAction));
    }

    public IQualeniaInputMode GetInputMode()
    {
        // Only the activate step does any work: deactivate and enter are null, exit is an empty
        // animation action, and the view's GameObject is the mode's state object.
        IQualeniaInputMode inputMode = InputModes.Create(
            "WwwCallInput",
            activate: Activate,
            stateGos: new GameObject[] { view.gameObject },
            deactivate: null,
            enter: null,
            exit: Animations.Action(() => { }));

        return inputMode;
    }
}
