/*
 * Builds game contexts for setups. AddCard loads a named card into the state and moves it to a
 * location. GainGold gives a player one gold and records the matching actions.
 */
using EpicServerCore;
using EpicCardsShared;

public static class TestContextHelper
{
	public static GameContext AddCard(CardLocation location, string cardName, int ownerId, GameContext context)
	{
		var repo = new CardRepository(context.State.Config.XmlLoader);
		GameCard card;
		context = context.WithState(repo.LoadCard(cardName, ownerId, CardLocation.Null, context.State, out card));
		context = context.MoveCard(card, location, MoveCardReason.AddCard, false, false);


		return context;
	}

	public static GameContext GainGold(this GameContext context, TargetSelectorPlayerEnum target)
	{
		var player = GameState_TargetSelectorPlayer.GetPlayer(context.State, target);

		// Inside WithState, the player is looked up again so the gold goes onto the current
		// state's copy; the action uses the ids read beforehand.
		return context
			.WithState(s => s.WithPlayer(GameState_TargetSelectorPlayer.GetPlayer(s, target).AddGold(1, string.Empty)))
			.AddAction(new GainGoldAction(string.Empty, string.Empty, string.Empty, player.PlayerId, player.Name, string.Empty))
			.AddSetPlayerAction(player.PlayerId)
			;
	}

	public static GameContext AddSetPlayerAction(this GameContext context, int playerId)
	{
		return context.AddAction(new SetPlayerAction(context.State.GetPlayerData(playerId, false)));
	}
}
