/*
 * Collects email, name and password for a new account. On enable it retitles the shared main panel
 * and shows only its create button, then enables that button only while all three fields hold
 * non-whitespace text; the createaccount action starts LoginManager.CreateAccount, which reads
 * these same fields.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class CreateAccountFormPanelManager : PanelBase
{
	public TMP_InputField emailInput;
	public TMP_InputField nameInput;
	public TMP_InputField passwordInput;

	private void OnEnable()
	{
		LoginUIController.Instance.panels.loginMainPanel.SetTitleText("Create account");
		LoginUIController.Instance.panels.loginMainPanel.newAccountButton.gameObject.SetActive(false);
		LoginUIController.Instance.panels.loginMainPanel.loginButton.gameObject.SetActive(false);
		LoginUIController.Instance.panels.loginMainPanel.createButton.gameObject.SetActive(true);
		UpdateCreateButtonState();
	}

	public void UpdateCreateButtonState()
	{
		// Newlines are stripped from the field text itself, not just for the check, so "bob\n"
		// becomes "bob" in the input.
		emailInput.text = emailInput.text.Replace("\n", string.Empty);
		nameInput.text = nameInput.text.Replace("\n", string.Empty);
		passwordInput.text = passwordInput.text.Replace("\n", string.Empty);

		if (emailInput.text.Trim().Length > 0 && nameInput.text.Trim().Length > 0 && passwordInput.text.Trim().Length > 0)
		{
			LoginUIController.Instance.panels.loginMainPanel.createButton.interactable = true;
		}
		else
		{
			LoginUIController.Instance.panels.loginMainPanel.createButton.interactable = false;
		}
	}

	public override void DoAction(string action)
	{
		// Actions are dropped with a warning while the inherited panelClickAllowed flag is false.
		if (!panelClickAllowed)
		{
			LoginManager.Instance.Logger.LogWarning("[CreateAccountFormPanelManager] Click is not allowed yet!");
			return;
		}

		switch (action.ToLower())
		{
			case "createaccount": // - handled
				LoginManager.Instance.CreateAccount();
				break;
			default:
				LoginManager.Instance.Logger.LogWarning("[CreateAccountFormPanelManager] Action [" + action + "] is not allowed");
				break;			
		}
	}
}
