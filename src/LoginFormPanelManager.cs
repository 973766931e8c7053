/*
 * Login form with username and password fields. On enable it retitles the shared main panel, shows
 * its new-account and login buttons and hides create, then enables login only while both fields
 * hold non-whitespace text. Its actions either open configured links or start LoginManager.Login,
 * which reads these fields.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class LoginFormPanelManager : PanelBase
{
	public TMP_InputField loginInput;
	public TMP_InputField passwordInput;

	private void OnEnable()
	{
		LoginUIController.Instance.panels.loginMainPanel.SetTitleText("Login");
		LoginUIController.Instance.panels.loginMainPanel.newAccountButton.gameObject.SetActive(true);
		LoginUIController.Instance.panels.loginMainPanel.loginButton.gameObject.SetActive(true);
		LoginUIController.Instance.panels.loginMainPanel.createButton.gameObject.SetActive(false);
		UpdateLoginButtonState();
	}

	public void UpdateLoginButtonState()
	{
		// Newlines are removed from the field text itself before the emptiness check, e.g.
		// "alice\n" becomes "alice".
		loginInput.text = loginInput.text.Replace("\n", string.Empty);
		passwordInput.text = passwordInput.text.Replace("\n", string.Empty);

		if (loginInput.text.Trim().Length > 0 && passwordInput.text.Trim().Length > 0)
		{
			LoginUIController.Instance.panels.loginMainPanel.loginButton.interactable = true;
		}
		else
		{
			LoginUIController.Instance.panels.loginMainPanel.loginButton.interactable = false;
		}
	}

	public override void DoAction(string action)
	{
		if (!panelClickAllowed)
		{
			LoginManager.Instance.Logger.LogWarning("[LoginFormPanelManager] Click is not allowed yet!");
			return;
		}

		// Matching is case-insensitive; createaccount here opens the configured link rather than
		// the in-app create form.
		switch (action.ToLower())
		{
			case "forgotpassword": // - handled
				Application.OpenURL(EpicServerCore.EpicConfig.ForgotPasswordLink);
				break;
			case "createaccount": // - handled
				Application.OpenURL(EpicServerCore.EpicConfig.KSCreateAccountLink);
				break;
			case "login": // - handled
				LoginManager.Instance.Login();
				break;
			default:
				LoginManager.Instance.Logger.LogWarning("[LoginFormPanelManager] Action [" + action + "] is not allowed");
				break;			
		}
	}
}
