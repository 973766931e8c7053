/*
 * Signs the player in with a Steam auth session ticket, or links Steam to an existing username and
 * password. If the player is already logged in, Login pops straight back to the caller. Otherwise
 * it pushes the login screen, finds this component there, stores the success callback and starts a
 * ticket request for the login call. GetSteamAuthTicket is the shared coroutine: it registers a
 * Steam callback, requests a ticket, waits for the callback, then hands the base64 ticket to the
 * login, link or create-account action. A successful reply reaches LoggedIn, which stores the
 * session, profile and purchase state, then pops the screen and calls the stored callback.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using com.belvaro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using qualenia.cardsystem;

public class SteamLoginV2 : MonoBehaviour {
  [SerializeField]
  private InputField _loginInput;
  [SerializeField]
  private InputField _passwordInput;
  [SerializeField]
  private Button _linkButton;
  [SerializeField]
  private WwwCallPopupV2 _wwwCallPopup;
  [SerializeField]
  private qualenia.cardsystem.Nav2Screen _screen;
  [SerializeField][Header("Www Calls")]
  private WwwCall steamLoginCall;
  [SerializeField]
  private WwwCall steamLinkCall;
  [SerializeField]
  public Button onEnterButton;

  /// <summary>
  /// Minimum seconds between handled Tab or Enter presses. It is needed because GetKey stays true
  /// on every frame the key is held.
  /// </summary>
  private const float InputDelta = 0.25f;
  private float _inputStarted;

  #region Steam Auth
  private bool mGetAuthSessionTicketIsDone;
  private EResult mGetAuthSessionTicketResult;
  private Callback<GetAuthSessionTicketResponse_t> mAuthSessionCallback;
  #endregion

  public static void Login(qualenia.cardsystem.Nav2Screen screen, System.Action<qualenia.cardsystem.Nav2Screen> onSuccess) {
    if (LoginInfo.Instance.IsLoggedIn) {
      screen.NavManager.PopScreen(() => {
        onSuccess(screen);
      });
    } else {
      screen.NavManager.PushScreen("SteamLoginTest", (s) => {
        var login = FindObjectOfType<SteamLoginV2>();
        // The success callback is stored before the ticket coroutine starts, so LoggedIn can call
        // it when a reply arrives.
        login._onSuccess = onSuccess;

        login.InitFormControls();
        login.StartCoroutine(login.GetSteamAuthTicket(login.TryLoginIntoExistingAccount));
      }, true);
    }
  }

  private Action<Nav2Screen> _onSuccess;

  /// <summary>
  /// Expects a login object with name, token2, id, isdeveloper and an optional purchases list, plus
  /// a profile object.
  /// </summary>
  private void LoggedIn(JObject json) {
    var loginInfo = json["login"];
    LoginInfo.Instance.RecordLogin(loginInfo["name"].ToString(), loginInfo["token2"].ToString(), loginInfo["id"].ToString());
    LoginInfo.Instance.Profile = JsonConvert.DeserializeObject<epicgameserver.epiccardsshared.Profile.UserProfile>(json["profile"].ToString());
    LoginInfo.Instance.RecordAccess(loginInfo["isdeveloper"]);

    // save purchased status here:
    var purchaseRepository = new PurchaseRepository();
    if (loginInfo["purchases"] != null) {
      var Purchases = JsonConvert.DeserializeObject<List<string>>(loginInfo["purchases"].ToString());
      // The full version counts as purchased only when the purchases list contains fullversion; a
      // missing list records false.
      purchaseRepository.SetPurchased((ObscuredBool)Purchases.Contains("fullversion"));
    } else {
      purchaseRepository.SetPurchased((ObscuredBool)false);
    }

    _screen.NavManager.PopScreen(() => {

      _onSuccess(_screen);
    });
  }

  private void InitFormControls() {
    _linkButton.onClick.AddListener(delegate {
      StartCoroutine(GetSteamAuthTicket(LinkAccount));
    });

    _loginInput.onValueChanged.AddListener(UpdateLoginButtonState);
    _passwordInput.onValueChanged.AddListener(UpdateLoginButtonState);
  }

  private void UpdateLoginButtonState(string inp) {
    // Strips typed newlines from both fields. The link button is enabled only when both hold
    // non-whitespace text.
    _loginInput.text = _loginInput.text.Replace("\n", string.Empty);
    _passwordInput.text = _passwordInput.text.Replace("\n", string.Empty);

    _linkButton.interactable = _loginInput.text.Trim().Length > 0 && _passwordInput.text.Trim().Length > 0;
  }

  public void CreateClick() {
    StartCoroutine(GetSteamAuthTicket((string ticket) => {
      SteamCreateAccountV2.CreateAccount(_screen, ticket);
    }));
  }

  private void LinkAccount(string ticket) {
    var form = new WWWForm();
    form.AddField("authTicket", ticket);
    form.AddField("Username", _loginInput.text);
    form.AddField("Password", _passwordInput.text);

    var www = new WwwRun(steamLinkCall.Generate(form.data));
    _wwwCallPopup.Show(steamLinkCall, www, LoggedIn, null, true, null, false);
  }

  private void TryLoginIntoExistingAccount(string ticket) {
    var form = new WWWForm();
    form.AddField("authTicket", ticket);
    
    var www = new WwwRun(steamLoginCall.Generate(form.data));
    _wwwCallPopup.Show(steamLoginCall, www, LoggedIn, null, true, null, false);
  }

  #region Steam Auth

  void OnGetAuthSessionTicketResponse(GetAuthSessionTicketResponse_t pCallback) {
    mGetAuthSessionTicketIsDone = true;
    mGetAuthSessionTicketResult = pCallback.m_eResult;
    QualeniaLogger.Log("OnGetAuthSessionTicketResponse() call " + mGetAuthSessionTicketResult.ToString());
  }

  /// <summary>
  /// When onFail is given, it receives the Steam result name before the error is logged; the
  /// callers in this class pass none.
  /// </summary>
  IEnumerator GetSteamAuthTicket(Action<string> callback, Action<string> onFail = null) {
    if (!SteamManager.Initialized) {
      QualeniaLogger.LogException(new Exception("Steam manager not initialized!"));
      yield break;
    }

    mAuthSessionCallback = Callback<GetAuthSessionTicketResponse_t>.Create(OnGetAuthSessionTicketResponse);

    // Waits ten frames after registering the callback before asking Steam for a ticket.
    for (var i = 0; i < 10; ++i) {
      yield return null;
    }

    // The buffer holds up to 1024 bytes, and ticketSize reports how many were written.
    var ticket = new byte[1024];
    uint ticketSize;

    mGetAuthSessionTicketIsDone = false;
    QualeniaLogger.Log("GetAuthSessionTicket() call");

    var authTicket = SteamUser.GetAuthSessionTicket(ticket, 1024, out ticketSize);

    // Checks once per frame until OnGetAuthSessionTicketResponse sets the done flag.
    while (!mGetAuthSessionTicketIsDone) {
      yield return null;
    }

    if (mGetAuthSessionTicketResult != EResult.k_EResultOK) {
      if (onFail != null) onFail(mGetAuthSessionTicketResult.ToString());
      QualeniaLogger.LogException(new Exception("Get Steam Auth ticket: " + mGetAuthSessionTicketResult.ToString()));
      yield break;
    }

    // Only the first ticketSize bytes are encoded, e.g. a 234-byte ticket gives a 312-character
    // base64 string.
    var authTicketStr = Convert.ToBase64String(ticket, 0, (int)ticketSize);

    callback(authTicketStr);
  }
  #endregion
  void Update() {

    // All key handling is skipped within 0.25 seconds of the last handled press.
    if (Time.realtimeSinceStartup - _inputStarted < InputDelta) { return; }
    if (Input.GetKey(KeyCode.Tab)) {
      QualeniaLogger.Log("Tab pressed " + Time.realtimeSinceStartup);
      _inputStarted = Time.realtimeSinceStartup;
      if (EventSystem.current.currentSelectedGameObject != null) {
        // Tab moves focus to the selectable below the current one, if there is one.
        var nextSelectable = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
        if (nextSelectable != null) {
          nextSelectable.Select();
        }
      }
    }

    if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter)) {
      QualeniaLogger.Log("Enter pressed " + Time.realtimeSinceStartup);
      _inputStarted = Time.realtimeSinceStartup;
      // Enter clicks the assigned enter button when it is interactable; otherwise it moves focus
      // down like Tab.
      if (onEnterButton != null && onEnterButton.interactable) {
        onEnterButton.onClick.Invoke();
      } else {
        if (EventSystem.current.currentSelectedGameObject != null) {
          var nextSelectable = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
          if (nextSelectable != null) {
            nextSelectable.Select();
          }
        }
      }
    }
  }
}
