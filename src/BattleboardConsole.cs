using UnityEngine;
using com.belvaro.epic;
using qualenia.cardsystem;

/// <summary>
/// Console commands for the battle board; input is trimmed and split on single spaces, so repeated
/// spaces yield empty tokens.
/// </summary>
public class BattleboardConsole : ConsoleInput {
	public QualeniaAnimHelper animHelper;

	public void HandleText(string text)
	{
        Battleboard.Instance.Logger.Log("Handle BattleboardConsole command '{0}'",text);
		text = text.Trim();
		// Blank or whitespace-only input does nothing.
		if( text.Length == 0 )
		{
			return;
		}
		string[] tokens = text.Split(new char[] {' '});
		string cmd = tokens[0];
        EpicServerCore.IGameController controller = Battleboard.Instance.GameController;
		// Each command is one of the controller's test helpers, by name, with its arguments.
		switch (cmd.ToLowerInvariant())
		{
			case "addcardtolocation":
				controller.AddCardToLocation(tokens[1], (EpicServerCore.CardLocation)System.Enum.Parse(typeof(EpicServerCore.CardLocation), tokens[2], true));
				break;
			case "setgold":
				controller.SetGold(int.Parse(tokens[1]));
				break;
			case "draw":
				controller.Draw(int.Parse(tokens[1]), tokens.Length > 2 ? (EpicServerCore.TargetSelectorPlayerEnum)System.Enum.Parse(typeof(EpicServerCore.TargetSelectorPlayerEnum), tokens[2], true) : EpicServerCore.TargetSelectorPlayerEnum.Current);
				break;
			case "discard":
				controller.Discard(int.Parse(tokens[1]), tokens.Length < 3 || bool.Parse(tokens[2]));
				break;
			default:
				Battleboard.Instance.Logger.LogWarning("Unknown board command '{0}'", cmd);
				break;
		}
	}
	
	public void TestPlayerDisplay() {
	}
}
