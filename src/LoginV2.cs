/*
 * Drives the username/password login screen. The static Login returns at once when already logged
 * in, hands off to SteamLoginV2 on Steam builds, or else pushes the "LoginTest" screen and stores
 * the success callback on the LoginV2 found there. The button handlers post form data through a
 * WwwCall shown in a WwwCallPopup. A successful reply reaches LoggedIn, which records session,
 * profile, access and purchase state, then pops the screen and invokes the stored callback. Update
 * adds Tab and Enter keyboard navigation.
 */
using System;
using com.belvaro;
using epicgameserver.epiccardsshared.Profile;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using qualenia.cardsystem;

public class LoginV2 : MonoBehaviour
{
  #region Inspector

  [SerializeField] WwwCall _wwwLoginCall;
  [SerializeField] UnityEngine.UI.InputField _loginInput;
  [SerializeField] UnityEngine.UI.InputField _passwordInput;
  [SerializeField] WwwCallPopupV2 _wwwCallPopup;
  [SerializeField] Nav2Screen _screen;

  #endregion

  /// <summary>
  /// Minimum seconds between accepted Tab/Enter presses; GetKey reports a held key every frame, so
  /// this limits a held key to one step per 0.25 s.
  /// </summary>
  private const float InputDelta = 0.25f;

  private float _inputStarted;
  private Action<Nav2Screen> _onSuccess;
  
  #region Monobehaviour
  
  public static void Login(Nav2Screen screen, Action<Nav2Screen> onSuccess)
  {
    if (LoginInfo.Instance.IsLoggedIn)
    {
      screen.NavManager.PopScreen(() => onSuccess(screen));
      return;
    }

    if (PlatformSpecificObject.IsSteamBuild)
    {
      SteamLoginV2.Login(screen, onSuccess);
      return;
    }

    screen.NavManager.PushScreen("LoginTest", s =>
    {
      var loginV2 = FindObjectOfType<LoginV2>();
      // The callback is kept on the instance because LoggedIn runs later, from the popup, and
      // calls it after popping the screen.
      loginV2._onSuccess = onSuccess;
    }, true);
  }
  
  private void LoggedIn(JObject json)
  {
    JToken token = json["login"];

    LoginInfo.Instance.RecordLogin(
      token["name"].ToString(), 
      token["token2"].ToString(),
      token["id"].ToString());
    
    LoginInfo.Instance.Profile = JsonConvert.DeserializeObject<UserProfile>(json["profile"].ToString());
    LoginInfo.Instance.RecordAccess(token["isdeveloper"]);

    PurchaseRepository repo = new PurchaseRepository();

    // The full version is marked purchased only when a "purchases" list is present and contains
    // "fullversion"; a missing list sets it to false.
    if (token["purchases"] != null)
    {
      var purchases = JsonConvert.DeserializeObject<System.Collections.Generic.List<string>>(token["purchases"].ToString());
      repo.SetPurchased(purchases.Contains("fullversion"));
    }
    else
    {
      repo.SetPurchased(false);
    }

    _screen.NavManager.PopScreen(() => _onSuccess(_screen));
  }

  private void Update()
  {
    // Example: a press accepted at 10.0 s sets _inputStarted to 10.0, so keys are ignored until
    // 10.25 s.
    if (Time.realtimeSinceStartup - _inputStarted < InputDelta)
    {
      return;
    }
    
    if (Input.GetKey(KeyCode.Tab))
    {
      QualeniaLogger.Log("Tab pressed " + Time.realtimeSinceStartup);
      _inputStarted = Time.realtimeSinceStartup;
      if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null)
      {
        var next = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.Selectable>().FindSelectableOnDown(); 
        if (next != null)
        {
          next.Select();
        }
      }
    }

    if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter) )
    {
      QualeniaLogger.Log("Enter pressed " + Time.realtimeSinceStartup);
      _inputStarted = Time.realtimeSinceStartup;
      // Enter clicks the configured button only while it is interactable; otherwise it acts like
      // Tab and moves focus to the selectable below the current one.
      if (onEnterButton != null && onEnterButton.interactable)
      {
        onEnterButton.onClick.Invoke();
      }
      else if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null)
      {
        var next = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.Selectable>().FindSelectableOnDown(); 
        if (next != null)
        {
          next.Select();
        }
      }
    }
  }

  #endregion
  
  #region Ui

  [SerializeField] public UnityEngine.UI.Button onEnterButton;

  public void LoginClick()
  {
    WWWForm form = new WWWForm();
    form.AddField("Username", _loginInput.text);
    form.AddField("Password", _passwordInput.text);

    var run = new WwwRun(_wwwLoginCall.Generate(form.data));
    _wwwCallPopup.Show(_wwwLoginCall, run, LoggedIn, null, true, null);
  }

  [SerializeField] WwwCall _wwwCreateCall;

  public void CreateAccountClick()
  {
    WWWForm form = new WWWForm();
    form.AddField("username", _loginInput.text);
    form.AddField("password", _passwordInput.text);
    // On a successful creation the reply is ignored and LoginClick runs, which reads the same
    // input fields, so the new account is logged in right away; the field names here are
    // lowercase, unlike LoginClick's.
    _wwwCallPopup.Show(_wwwCreateCall, new WwwRun(_wwwCreateCall.Generate(form.data)), created => LoginClick(), null, true, null);
  }
  
  #endregion
}
