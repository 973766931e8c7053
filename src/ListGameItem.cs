/*
 * Builds one game-list entry from a server JSON token. Most keys are optional: each is read only
 * when present, so missing ones leave 0, false or null. Challenge entries rewrite the opponent
 * name and whether action is needed, and the health values are matched to the logged-in user
 * through LoginInfo.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class ListGameItem
{
    public class ListGameClientData
    {
        [JsonProperty(PropertyName = "player0")] public string player0 { get; set; }
        [JsonProperty(PropertyName = "player0health")] public int player0health { get; set; }
        [JsonProperty(PropertyName = "player1")] public string player1 { get; set; }
        [JsonProperty(PropertyName = "player1health")] public int player1health { get; set; }
    }

    public ListGameItem(JToken gameData)
	{     
		if(gameData["gameid"] != null)
		{
			GameId = gameData["gameid"].Value<int>();
		}
		if(gameData["draftid"] != null)
		{
			DraftId = gameData["draftid"].Value<int>();
		}
		if(gameData["queueid"] != null)
		{
			QueueId = gameData["queueid"].Value<int>();
		}
		if(gameData["challengeid"] != null)
		{
			ChallengeId = gameData["challengeid"].Value<int>();
		}
		GameType = OnlineGameTypeHelper.Parse(gameData.Value<string>("gametype"));
		if(gameData["timing"] != null)
		{
			Timing = gameData["timing"].Value<string>();
		}
		if(gameData["actionneeded"] != null)
		{
            ActionNeeded = gameData["actionneeded"].Value<bool>();
        }
		if(gameData["opponentname"] != null)
		{
			OppName = gameData["opponentname"].Value<string>();
		}
		// A challenge entry blanks OppName first, and only an Open challenge fills it back.
		// Example: challengername "Bob" while logged in as "bob" is the user's own challenge, so
		// ActionNeeded becomes false and opponentname is used instead.
		if(gameData["challengername"] != null)
		{
			OppName = string.Empty;
			if (gameData["status"] != null && gameData["status"].Value<string>() == "Open") {
				ActionNeeded = true;
				OppName = gameData["challengername"].Value<string>();
				if(OppName.ToLowerInvariant() == LoginInfo.Instance.Username.ToLowerInvariant())
				{
					ActionNeeded = false;
					OppName = gameData["opponentname"].Value<string>();
				}
			}
		}
		if(gameData["won"] != null)
		{
			Won = gameData["won"].Value<bool>();
		}
		if(gameData["displaylostgame"] != null)
		{
			DisplayLostGame = gameData["displaylostgame"].Value<bool>();
		}
		// Both spellings are accepted; when both appear, the camelCase one wins because it is read
		// last.
		if(gameData["displayLostGame"] != null)
		{
			DisplayLostGame = gameData["displayLostGame"].Value<bool>();
		}
		if(gameData["tournamentgame"] != null)
		{
			TournamentGame = gameData["tournamentgame"].Value<bool>();
		}
		// The pattern match skips a missing or non-object clientdata, leaving both health values
		// null.
		if(gameData["clientdata"] != null && gameData["clientdata"] is JObject clientData)
		{
			var clData = clientData.ToObject<ListGameClientData>();
			if(gameData["player0id"] != null)
			{
				// Example: user 7 with player0id 7 and player1id 9 gives OppHealth = player1health
				// and MyHealth = player0health.
				OppHealth = gameData["player0id"].Value<int>() == LoginInfo.Instance.UserId ? clData.player1health : clData.player0health;
			}
			if(gameData["player1id"] != null)
			{
				MyHealth = gameData["player1id"].Value<int>() == LoginInfo.Instance.UserId ? clData.player1health : clData.player0health;
			}
		}
        if(gameData["lastupdatedtime"] != null)
        {
            // DateTime.Parse uses the current culture and throws on text it cannot read; the
            // camelCase key below overrides this one.
            lastUpdate = DateTime.Parse(gameData["lastupdatedtime"].Value<string>());
        }
        if (gameData["lastUpdatedTime"] != null)
        {
            lastUpdate = DateTime.Parse(gameData["lastUpdatedTime"].Value<string>());
        }
	}

	public int GameId { get; set; }
	public int DraftId { get; set; }
	public int QueueId { get; set; }
	public int ChallengeId { get; set; }
	public string OppName { get; set; }
	public OnlineGameType GameType { get; set; }
	public string Timing { get; set; }
	public bool ActionNeeded { get; set; }
	public bool Won { get; set; }
	public bool DisplayLostGame { get; set; }
	public bool TournamentGame { get; set; }
	public int? MyHealth { get; set; }
	public int? OppHealth { get; set; }
	public DateTime lastUpdate;
}
