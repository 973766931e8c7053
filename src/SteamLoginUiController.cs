/*
 * Runs the Steam login screen. Start wires buttons and inputs, waits for Steam, requests a session
 * ticket and posts it base64-encoded to steamLoginCall. If that call fails, the login form appears
 * so the player can link an account with username and password, which LoginClick posts with a
 * fresh ticket to steamLinkCall. Both calls end in LoginSuccessfull, which stores session,
 * profile, access and purchases, then shows a popup that leaves the screen. The ticket request is
 * asynchronous: a Steam callback sets a done flag and result that the coroutines poll each frame.
 */
using com.belvaro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Steamworks;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using qualenia.cardsystem;
using qualenia.Functional;
using qualenia.uxml;

public class SteamLoginUiController : BaseUIController
{
    [Header("Www Calls")]
    [SerializeField] WwwCall steamLoginCall;
    [SerializeField] WwwCall steamLinkCall;

    [Header("Login form")]
    [SerializeField] GameObject loginForm;
    [SerializeField] TMP_InputField qualeniaLogin;
    [SerializeField] TMP_InputField qualeniaPassword;
    [SerializeField] ButtonWithTextMesh forgotButton;

    [Header("Bottom Buttons")]
    [SerializeField] ButtonWithTextMesh loginButton;
    [SerializeField] ButtonWithTextMesh newAccButton;

    /// <summary>
    /// Set by OnGetAuthSessionTicketResponse; the coroutines reset it before each request and wait
    /// for it to become true.
    /// </summary>
    bool mGetAuthSessionTicketIsDone;
    EResult mGetAuthSessionTicketResult;

    Callback<GetAuthSessionTicketResponse_t> mAuthSessionCallback;

    void OnGetAuthSessionTicketResponse(GetAuthSessionTicketResponse_t pCallback)
    {
        mGetAuthSessionTicketIsDone = true;
        mGetAuthSessionTicketResult = pCallback.m_eResult;
        
        QualeniaLogger.Log("OnGetAuthSessionTicketResponse() call " + mGetAuthSessionTicketResult);
    }

    IEnumerator Start()
    {
        loginButton.onClick.AddListener(() => StartCoroutine(LoginClick()));
        newAccButton.onClick.AddListener(NewAccountClick);
        forgotButton.onClick.AddListener(ForgotPasswordClick);

        qualeniaLogin.onValueChanged.AddListener(UpdateLoginButtonState);
        qualeniaPassword.onValueChanged.AddListener(UpdateLoginButtonState);

        // One frame passes after wiring listeners before Steam's state is checked; if Steam is not
        // initialized the coroutine stops and no login call is made.
        yield return null;

        if (SteamManager.Initialized == false)
        {
            QualeniaLogger.LogException(new Exception("Steam manager not initialized!"));
            yield break;
        }

        mAuthSessionCallback = Callback<GetAuthSessionTicketResponse_t>.Create(OnGetAuthSessionTicketResponse);

        // Wait some time to ensure Steam is initialized, and GetAuthSessionResponse_t callback

        for (int i = 0; i < 10; i++)
        {
            yield return null;
        }


        byte[] pTicket = new byte[1024];
        // Resetting before the request matters: a true left from an earlier ticket would end the
        // wait below before this request's response arrives.
        mGetAuthSessionTicketIsDone = false;
        QualeniaLogger.Log("GetAuthSessionTicket() call");
        HAuthTicket pAuthTicket = SteamUser.GetAuthSessionTicket(pTicket, 1024, out uint pcbTicket);

        while (mGetAuthSessionTicketIsDone == false)
        {
            yield return null;
        }

        // Any result other than OK pops the screen without attempting login.
        if (mGetAuthSessionTicketResult != EResult.k_EResultOK)
        {
            PopScreen();
            QualeniaLogger.LogException(new Exception("Get Steam Auth ticket: " + mGetAuthSessionTicketResult));
            yield break;
        }

        // Only the first pcbTicket bytes of the 1024-byte buffer are the ticket; e.g. if Steam
        // reports 234 bytes, bytes 0–233 are encoded and the zeroed remainder is dropped.
        string strAuthTicket = Convert.ToBase64String(pTicket, 0, (int)pcbTicket);
        WWWForm form = new WWWForm();
        form.AddField("authTicket", strAuthTicket);

        var onSteamLoginSuccess = new JsonDelegate(LoginSuccessfull);
        var loginRun = new WwwRun(steamLoginCall.Generate(form.data));

        var popup = popups.GetPopup<WwwCallPopup>();
        popup.MatchAction(p =>
            {
                p.Setup(this,
                    steamLoginCall, loginRun,
                    onSteamLoginSuccess,
                    s =>
                    {
                        // Failure handler: shows the login form and login button so the player can
                        // try linking with credentials instead.
                        loginForm.SetActive(true);
                        loginButton.gameObject.SetActive(true);
                    }, string.Empty, null);
                popups.Show(p, false, true);
            }, () => Debug.LogWarning("Www call popup not found"));
    }

    void LoginSuccessfull(JToken data)
    {
        JToken login = data["login"];
        LoginInfo.Instance.RecordLogin(login["name"].ToString(), login["token2"].ToString(), login["id"].ToString());
        LoginInfo.Instance.Profile =
            JsonConvert.DeserializeObject<epicgameserver.epiccardsshared.Profile.UserProfile>(data["profile"].ToString());

        LoginInfo.Instance.RecordAccess(login["isdeveloper"]);
        QualeniaLogger.Log("Logged in. Syncing expansions");
        // The "purchases" token is converted to a string array and passed whole to
        // Purchases.SyncPurchases.
        Purchases.SyncPurchases((login["purchases"] as JArray).ToObject<string[]>());

        Action okClick = () =>
        {
            // If the screen was opened with a "PopAndPush" argument, Ok replaces this screen with
            // the one it names; otherwise it just pops.
            if (Args.ContainsKey("PopAndPush"))
            {
                navManager.PopAndPushScreen(GetStringArg("PopAndPush", string.Empty));
            }
            else
            {
                navManager.PopScreen();
            }
        };

        Option<InfoMessagePopup> bubble = popups.GetPopup<InfoMessagePopup>();
        bubble.MatchAction(popup =>
            {
                popup.SetDescription("Logged in successfully!");
                popup.SetButton("Ok", okClick);

                popups.Show(popup, false, true);
            },
            () => QualeniaLogger.LogException(new Exception("Info popup not found")));
    }

    void UpdateLoginButtonState(string inp)
    {
        // Newlines typed into either field are stripped, and login is enabled only when both
        // fields contain non-whitespace text; e.g. a login of "  " trims to length 0 and keeps the
        // button disabled.
        qualeniaLogin.text = qualeniaLogin.text.Replace("\n", string.Empty);
        qualeniaPassword.text = qualeniaPassword.text.Replace("\n", string.Empty);
        loginButton.interactable = qualeniaLogin.text.Trim().Length > 0 && qualeniaPassword.text.Trim().Length > 0;
    }

    IEnumerator LoginClick()
    {
        // The form and button stay hidden while the link request runs; the failure handler shows
        // them again.
        loginForm.SetActive(false);
        loginButton.gameObject.SetActive(false);

        // The callback is created again and the same ticket sequence as in Start runs, so each
        // link attempt sends a newly requested ticket.
        mAuthSessionCallback = Callback<GetAuthSessionTicketResponse_t>.Create(OnGetAuthSessionTicketResponse);

        // Wait some time to ensure Steam is initialized, and GetAuthSessionResponse_t callback

        for (int i = 0; i < 10; i++)
        {
            yield return null;
        }

        byte[] pTicket = new byte[1024];
        mGetAuthSessionTicketIsDone = false;
        QualeniaLogger.Log("GetAuthSessionTicket() call");
        HAuthTicket pAuthTicket = SteamUser.GetAuthSessionTicket(pTicket, 1024, out uint pcbTicket);

        while (mGetAuthSessionTicketIsDone == false)
        {
            yield return null;
        }

        if (mGetAuthSessionTicketResult != EResult.k_EResultOK)
        {
            PopScreen();
            QualeniaLogger.LogException(new Exception("Get Steam Auth ticket: " + mGetAuthSessionTicketResult));
            yield break;
        }

        string strAuthTicket = Convert.ToBase64String(pTicket, 0, (int)pcbTicket);
        WWWForm form = new WWWForm();
        form.AddField("authTicket", strAuthTicket);
        // Besides the ticket, the link call carries the entered username and password.
        form.AddField("userName", qualeniaLogin.text);
        form.AddField("password", qualeniaPassword.text);

        var loginRun = new WwwRun(steamLinkCall.Generate(form.data));

        var popup = popups.GetPopup<WwwCallPopup>();
        popup.MatchAction(p =>
            {
                p.Setup(this,
                    steamLinkCall, loginRun,
                    new JsonDelegate(LoginSuccessfull),
                    s =>
                    {
                        loginForm.SetActive(true);
                        loginButton.gameObject.SetActive(true);
                    }, string.Empty, null);
                popups.Show(p, false, true);
            }, () => Debug.LogWarning("Www call popup not found"));
    }

    /// <summary>
    /// Both of these handlers open configured pages through Application.OpenURL rather than
    /// handling the action in game.
    /// </summary>
    void ForgotPasswordClick()
    {
        Application.OpenURL(EpicServerCore.EpicConfig.ForgotPasswordLink);
    }

    void NewAccountClick()
    {
        Application.OpenURL(EpicServerCore.EpicConfig.KSCreateAccountLink);
    }
}
