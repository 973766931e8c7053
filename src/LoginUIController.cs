/*
 * Controller for the login screen: a lazily found singleton through which the other login classes
 * reach the panels. Back steps from the create form to the login form, or leaves the screen from
 * the login form. OnLoggedIn moves to a PopAndPush target if one was passed in, and otherwise pops
 * back.
 */
using UnityEngine;
using System;

public class LoginUIController : BaseUIController
{
	public LoginPanelsManager panels;

	private static LoginUIController _instance;
	public static LoginUIController Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<LoginUIController>();
			}
			return _instance;
		}
	}

    public override void BackClick()
    {
        LoginManager.Instance.Logger.Log("[LoginUIController] [BackClick");
        if (panels.loginFormPanel.gameObject.activeInHierarchy)
        {
            navManager.PopScreen();
        }
        else if (panels.createAccountFormPanel.gameObject.activeInHierarchy)
        {
            panels.createAccountFormPanel.HideInstantly();
            panels.loginFormPanel.ShowInstantly();
        }
    }

    public void OnLoggedIn()
    {
        //if popandpush argument is sent use that instead
        if(Args.ContainsKey("PopAndPush"))
        {
            navManager.PopAndPushScreen(GetStringArg("PopAndPush", String.Empty));
            return;
        }
        navManager.PopScreen();
    }
}
