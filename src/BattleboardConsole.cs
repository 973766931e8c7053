/*
 * Turns a typed console line into a call on the battleboard's game controller. The first
 * space-separated token picks the command, case-insensitively, and the remaining tokens are parsed
 * as its arguments. Missing or unparsable arguments, and any exception from AddCardToLocation, are
 * logged as a refusal with a usage hint instead of running the command. Unknown commands only log
 * a warning.
 */
using UnityEngine;
using com.belvaro.epic;
using qualenia.cardsystem;

public class BattleboardConsole : ConsoleInput {
	public QualeniaAnimHelper animHelper;

	public void HandleText(string text)
	{
        Battleboard.Instance.Logger.Log("Handle BattleboardConsole command '{0}'",text);
		text = text.Trim();
		if( text.Length == 0 )
		{
			return;
		}
		// Splitting on single spaces keeps empty tokens, so 'draw  2' with two spaces yields
		// tokens[1] == "" and the parse below refuses it.
		string[] tokens = text.Split(new char[] {' '});
		string cmd = tokens[0];
        EpicServerCore.IGameController controller = Battleboard.Instance.GameController;
		// Each command is one of the controller's test helpers, by name, with its arguments;
		// arguments that don't parse are refused with a warning.
		int amount;
		EpicServerCore.CardLocation location;
		// These are the values used when the optional argument is left out: Draw targets the
		// current player and Discard acts on the opponent.
		EpicServerCore.TargetSelectorPlayerEnum player = EpicServerCore.TargetSelectorPlayerEnum.Current;
		bool opponent = true;
		switch (cmd.ToLowerInvariant())
		{
			case "addcardtolocation":
				if (tokens.Length < 3 || !TryParseEnum(tokens[2], out location))
				{
					Refuse(text, "usage: AddCardToLocation <card> <location>");
					break;
				}
				try
				{
					controller.AddCardToLocation(tokens[1], location);
				}
				catch (System.Exception e)
				{
					Refuse(text, e.Message);
				}
				break;
			case "setgold":
				if (tokens.Length < 2 || !int.TryParse(tokens[1], out amount))
				{
					Refuse(text, "usage: SetGold <amount>");
					break;
				}
				controller.SetGold(amount);
				break;
			case "draw":
				// The player argument is checked only when it is present. So 'draw 2' draws two
				// cards for the current player, while 'draw 2 foo' is refused.
				if (tokens.Length < 2 || !int.TryParse(tokens[1], out amount) || (tokens.Length > 2 && !TryParseEnum(tokens[2], out player)))
				{
					Refuse(text, "usage: Draw <count> [player]");
					break;
				}
				controller.Draw(amount, player);
				break;
			case "discard":
				if (tokens.Length < 2 || !int.TryParse(tokens[1], out amount) || (tokens.Length > 2 && !bool.TryParse(tokens[2], out opponent)))
				{
					Refuse(text, "usage: Discard <count> [opponent true/false]");
					break;
				}
				controller.Discard(amount, opponent);
				break;
			default:
				Battleboard.Instance.Logger.LogWarning("Unknown board command '{0}'", cmd);
				break;
		}
	}

	private static bool TryParseEnum<T>(string token, out T value) where T : struct
	{
		// Enum.TryParse also accepts numeric text such as '7'. IsDefined turns that away unless
		// the number is a declared member, and it also rejects combined names such as 'A, B' that
		// match no single member.
		return System.Enum.TryParse(token, true, out value) && System.Enum.IsDefined(typeof(T), value);
	}

	private static void Refuse(string text, string reason)
	{
		Battleboard.Instance.Logger.LogWarning("cannot run '{0}': {1}", text, reason);
	}
	
	public void TestPlayerDisplay() {
	}
}
