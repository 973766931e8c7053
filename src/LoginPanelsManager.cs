/*
 * Holds the three login panels, which other classes reach through LoginUIController.panels.
 */
using UnityEngine;

public class LoginPanelsManager : MonoBehaviour
{
    public LoginMainPanel loginMainPanel;
    public LoginFormPanelManager loginFormPanel;
    public CreateAccountFormPanelManager createAccountFormPanel;
}
