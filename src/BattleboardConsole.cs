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
	}
	
	public void TestPlayerDisplay() {
	}
}
