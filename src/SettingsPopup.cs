/*
 * Handles settings menu actions by name, ignoring case. Exit goes back, concede asks for
 * confirmation first, game log hides the popup and opens the log, and settings only hides and logs
 * a warning. All actions are refused until clicks are allowed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPopup : PopupBase
{
	public Button exitButton;
	public LayoutElement exitRealtimeButton;

	public GameObject bugReporterPrefab;

	public override void DoAction(string action)
	{
		if (!clickAllowed)
		{
			Battleboard.Instance.Logger.LogWarning("click is not allowed yet!");
			return;
		}

		// Lowercasing means "Exit" and "exit" both match.
		switch (action.ToLowerInvariant())
		{
			case "exit":
			    BattleboardUIController.Instance.BackClick();
				break;

            case "concede":
			    {
			        // Runs only if the confirm popup accepts; it hides this popup and then
			        // concedes.
			        Action act = () =>
			        {
			            HideInstantly();
			            BattleboardUIController.Instance.ConcedeClick();
                    };
			        BattleboardUIController.Instance.confirmPopup.Init(this, "Are you sure you want to concede?", act);
			        BattleboardUIController.Instance.confirmPopup.ShowInstantly();
                }
			    break;

			case "settings":
				HideInstantly();
				Battleboard.Instance.Logger.LogWarning("settings is not imlemented yet");
				break;

			case "gamelog":
				HideInstantly();
				BattleboardUIController.Instance.ShowGameLog();
				break;

			default:
				Battleboard.Instance.Logger.LogWarning("action [" + action + "] is not allowed");
				break;
		}
	}

	public void ShowBugReporter()
	{
		// The bug reporter is instantiated before this popup hides.
		Instantiate(bugReporterPrefab);
		HideInstantly();
	}
}
