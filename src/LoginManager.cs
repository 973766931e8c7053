/*
 * Sends login and account-creation requests built from the form panels' fields and handles their
 * JSON replies. Each request shows a progress popup, encodes a form, turns it into a request
 * through a WwwCall and a WwwRun, and hands these to a WwwCallPopup with a success callback and a
 * failure callback that closes the progress popup. AccountCreated copies the new name into the
 * login form and switches panels; LoggedIn stores the session and profile in LoginInfo, sets the
 * purchase flag and lets LoginUIController leave the login screen.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using epicgameserver.epiccardsshared.Profile;

public class LoginManager : MonoBehaviour
{
	/// <summary>
	/// Generate receives the encoded form bytes, and its result is what the WwwRun is built from.
	/// </summary>
	public WwwCall wwwLoginCall;
	public WwwCall wwwCreateCall;

	private static LoginManager _instance;
	public static LoginManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<LoginManager>();
			}
			return _instance;
		}
	}

	public com.belvaro.QualeniaLog Logger = com.belvaro.QualeniaLogger.GetLog("login");

	public void CreateAccount()
	{
		var wwwPopup = LoginUIController.Instance.popups.GetPopup("WwwPopup") as WwwPopup;

		wwwPopup.SetTitle("Creating Account");
		wwwPopup.SetDescription("");
		LoginUIController.Instance.popups.Show(wwwPopup);

		WWWForm postForm = new WWWForm();
		// Keys are sent exactly as written; their casing differs from the Login form ("username"
		// here, "Username" there).
		postForm.AddField("username", LoginUIController.Instance.panels.createAccountFormPanel.nameInput.text);
		postForm.AddField("password", LoginUIController.Instance.panels.createAccountFormPanel.passwordInput.text);
        postForm.AddField("Email", LoginUIController.Instance.panels.createAccountFormPanel.emailInput.text);

		var wwwRun = new WwwRun(wwwCreateCall.Generate(postForm.data));

        // On failure only the progress popup is closed; the message is not used.
        Action<string> failAction = (string message) =>
        {
            LoginUIController.Instance.popups.Close(wwwPopup);
        };

        var wwwCallPopup = LoginUIController.Instance.popups.GetPopup("WwwCallPopup") as WwwCallPopup;
        wwwCallPopup.Setup(LoginUIController.Instance,wwwCreateCall, wwwRun, AccountCreated, failAction);
		LoginUIController.Instance.popups.Show(wwwCallPopup);
	}

	public void Login()
	{
		var wwwPopup = LoginUIController.Instance.popups.GetPopup("WwwPopup") as WwwPopup;

		wwwPopup.SetTitle("Logging In");
		wwwPopup.SetDescription("");
		LoginUIController.Instance.popups.Show(wwwPopup);

		WWWForm postForm = new WWWForm();
		postForm.AddField("Username", LoginUIController.Instance.panels.loginFormPanel.loginInput.text);
		postForm.AddField("Password", LoginUIController.Instance.panels.loginFormPanel.passwordInput.text);

		var wwwRun = new WwwRun(wwwLoginCall.Generate(postForm.data));

        Action<string> failAction = (string message) =>
        {
            LoginUIController.Instance.popups.Close(wwwPopup);
        };

        var wwwCallPopup = LoginUIController.Instance.popups.GetPopup("WwwCallPopup") as WwwCallPopup;
        wwwCallPopup.Setup(LoginUIController.Instance, wwwLoginCall, wwwRun, LoggedIn, failAction);
		LoginUIController.Instance.popups.Show(wwwCallPopup);
	}

	private void AccountCreated(JObject json)
	{
		com.belvaro.QualeniaLogger.Log("[AccountCreated] " + json.ToString());

		// The progress popup is looked up by name again, since this callback does not receive the
		// one shown in CreateAccount.
		var wwwPopup = LoginUIController.Instance.popups.GetPopup("WwwPopup") as WwwPopup;
		LoginUIController.Instance.popups.Close(wwwPopup);

		var infoPopup = LoginUIController.Instance.popups.GetPopup("InfoMessagePopup") as InfoMessagePopup;
		infoPopup.SetDescription("Your new account is successfuly created!");
		infoPopup.SetButtonText("OK");

		// Pressing OK fills the login name with the name just registered, clears the password and
		// swaps the create form for the login form.
		infoPopup.SetButtonAction(() =>
				{
					LoginUIController.Instance.panels.loginFormPanel.loginInput.text = LoginUIController.Instance.panels.createAccountFormPanel.nameInput.text;
					LoginUIController.Instance.panels.loginFormPanel.passwordInput.text = string.Empty;

					LoginUIController.Instance.popups.Close(infoPopup);
					LoginUIController.Instance.panels.createAccountFormPanel.HideInstantly();
					LoginUIController.Instance.panels.loginFormPanel.ShowInstantly();
				} );
		LoginUIController.Instance.popups.Show(infoPopup);
	}

	private void LoggedIn(JObject json)
	{
		com.belvaro.QualeniaLogger.Log("[LoggedIn]");
		var wwwPopup = LoginUIController.Instance.popups.GetPopup("WwwPopup") as WwwPopup;
		LoginUIController.Instance.popups.Close(wwwPopup);
		// Expects json["login"] with name, token2, id, isdeveloper and an optional purchases list,
		// plus json["profile"]; if a required key is missing the indexer yields null and the
		// ToString call throws.
		var loginData = json["login"];

		LoginInfo.Instance.RecordLogin(loginData["name"].ToString(), loginData["token2"].ToString(), loginData["id"].ToString());
		LoginInfo.Instance.Profile = JsonConvert.DeserializeObject<UserProfile>(json["profile"].ToString());
		
		LoginInfo.Instance.RecordAccess(loginData["isdeveloper"]);
		var purchaseRepository = new PurchaseRepository();
		// With no purchases entry the flag is set false; otherwise it is true only if the list
		// contains "fullversion", e.g. ["fullversion"] gives true and [] gives false.
		if(loginData["purchases"] != null)
		{
			var purchasestList = JsonConvert.DeserializeObject<List<string>>(loginData["purchases"].ToString());
			purchaseRepository.SetPurchased(purchasestList.Contains("fullversion"));
		}
		else
		{
			purchaseRepository.SetPurchased(false);
		}
		LoginUIController.Instance.OnLoggedIn();
	}
}
