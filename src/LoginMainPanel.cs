/*
 * Shared frame for the login screen, whose title and buttons the form panels switch when they are
 * enabled.
 */
using UnityEngine;
using TMPro;

public class LoginMainPanel : PanelBase
{
	public TextMeshProUGUI title;
	public ButtonWithTextMesh newAccountButton;
	public ButtonWithTextMesh loginButton;
	public ButtonWithTextMesh createButton;

	public void SetTitleText(string text)
	{
		title.text = text;
	}
}
