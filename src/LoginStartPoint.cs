/*
 * On start it shows the login form; when IsSteamBuild is set it first moves to SteamLoginScreen,
 * forwarding any PopAndPush argument so that the target screen is kept.
 */
using UnityEngine;
using System.Collections;

using System;

public class LoginStartPoint : MonoBehaviour
{
    void Start()
    {
        if(PlatformSpecificObject.IsSteamBuild)
        {
            var popupParameters = new Hashtable();
            if(LoginUIController.Instance.Args.ContainsKey("PopAndPush"))
            {
                popupParameters.Add("PopAndPush", LoginUIController.Instance.GetStringArg("PopAndPush", String.Empty));
            }
            LoginUIController.Instance.navManager.PopAndPushScreen("SteamLoginScreen", popupParameters);
        }
        LoginUIController.Instance.panels.loginFormPanel.ShowInstantly();
    }
}
