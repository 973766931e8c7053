/*
 * Builds a full game record from a server JSON token. Every key except the two seconds-left values
 * is read without a presence check, so the token must carry them. Avatar and playmat paths are cut
 * to their last segment, with defaults for empty values, and myIndex places the logged-in user as
 * player 1 or 2.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

public class OnlineGameItem 
{
	public OnlineGameItem(JToken gameData)
	{
        GameId = gameData["gameid"].Value<int>();
        RowVersion = gameData["rowversion"].Value<string>();
        MmData = gameData["mmdata"];
        // Parsed case-insensitively; text naming no GameTiming member makes Enum.Parse throw.
        Timing = (GameTiming)System.Enum.Parse(typeof(GameTiming), gameData["timing"].Value<string>(), true);
        GameType = OnlineGameTypeHelper.Parse(gameData.Value<string>("gametype"));
        P1 = gameData["player1name"].Value<string>();
        P2 = gameData["player2name"].Value<string>();
        // Player ids are kept as strings, and myIndex compares them as strings.
        P1Id = gameData["player1id"].Value<string>();
        P2Id = gameData["player2id"].Value<string>();
        P1Avatar = ParseAvatar(gameData["player1avatar"].Value<string>());
        P2Avatar = ParseAvatar(gameData["player2avatar"].Value<string>());
        P1Playmat = ParsePlaymat(gameData["player1playmat"].Value<string>());
        P2Playmat = ParsePlaymat(gameData["player2playmat"].Value<string>());
        CurrentPlayerIdx = gameData["currentplayeridx"].Value<int>();
        EndReason = gameData["endreason"].Value<string>();
        WinnerIdx = gameData["winneridx"].Value<int>();
        Source = gameData["source"].Value<string>();
        Seed = gameData["gameseed"].Value<int>();
        LastMoveOrder = gameData["lastmoveorder"].Value<int>();
        // Decks are kept as JSON text rather than as tokens.
        P1Deck = gameData["player1startingdeck"].ToString();
        P2Deck = gameData["player2startingdeck"].ToString();
        // The seconds-left values are optional and stay 0 when absent.
        if(gameData["player1secondsleft"] != null)
        {
        	player1secondsleft = gameData["player1secondsleft"].Value<float>();
        }
        if(gameData["player2secondsleft"] != null)
        {
        	player2secondsleft = gameData["player2secondsleft"].Value<float>();
        }
	}
    
    public int GameId { get; set; }
    public GameTiming Timing { get; private set; }
    public OnlineGameType GameType { get; private set; }
    public string P1 { get; set; }
    public string P2 { get; set; }
    public string P1Avatar { get; set; }
    public string P2Avatar { get; set; }
    public string P1Playmat { get; set; }
    public string P2Playmat { get; set; }
    public string P1Deck { get; set; }
    public string P2Deck { get; set; }
    public string P1Id { get; set; }
    public string P2Id { get; set; }
    public JToken MmData { get; set; }
    public string ClientData { get; set; }
    public string EndReason { get; set; }
    public int WinnerIdx { get; set; }
    public int CurrentPlayerIdx { get; set; }
    public string Source { get; set; }
    public int Ago { get; set; }
    public int Seed { get; set; }
    public string WebsocketGameUrl { get; set; }
    [System.Obsolete] public string MoveToken { get; set; }
    public string RowVersion { get; set; }
    public int LastMoveOrder { get; set; }
    public float player1secondsleft { get; set; }
    public float player2secondsleft { get; set; }

    /// <summary>
    /// 1-based: with user id 42, P1Id "42" gives 1 and any other P1Id gives 2, compared on the
    /// decimal string form.
    /// </summary>
    public int myIndex => P1Id == LoginInfo.Instance.UserId.ToString() ? 1 : 2;

    /// <summary>
    /// Example: "avatars/Knight" becomes "Knight"; null or empty gives the default avatar.
    /// </summary>
    string ParseAvatar(string avatarPath)
    {
        if (string.IsNullOrEmpty(avatarPath))
        {
            return "MurderousNecromancer";
        }
        return avatarPath.Split('/').Last();
    }
    string ParsePlaymat(string playmatPath)
    {
        if (string.IsNullOrEmpty(playmatPath))
        {
            return "good1";
        }
        return playmatPath.Split('/').Last();
    }
}
