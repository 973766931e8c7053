/*
 * Builds a lobby summary of an online game from an OnlineGameItem. It holds both players, with
 * "Follower" as the default avatar, the parsed client data, and the local player's 1-based index
 * found by matching the login user id. Turn, win and sanity values are then derived from that
 * index.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class NetworkGamePlayer {
    public string Name;
    public string Avatar;
    public PlayerStats UserData = null;
}

public class NetworkGame : NetworkGameBase
{
    public NetworkGame(OnlineGameItem gi)
    {
        Players = new NetworkGamePlayer[] {
            new NetworkGamePlayer() { Name = gi.P1, Avatar = gi.P1Avatar??"Follower" },
            new NetworkGamePlayer() { Name = gi.P2, Avatar = gi.P2Avatar??"Follower" }
        };

        ClientData = this.parsejson(gi.ClientData);
        this.Id = gi.GameId;
        this.SecondsAgo = gi.Ago;

        // Player ids are compared as strings against the login user id; a game without the local
        // player throws.
        if (string.Equals(gi.P1Id, LoginInfo.Instance.UserId.ToString()))
        {
            this.MyIdx = 1;
        } else if(string.Equals(gi.P2Id, LoginInfo.Instance.UserId.ToString()))
        {
            this.MyIdx = 2;
        } else
        {
            throw new UnityException("Unable to find myself");
        }

        // Any EndReason other than "InProgress" counts as ended.
        this.IsEnded = gi.EndReason != "InProgress";
        this.IsMyWin = gi.WinnerIdx == this.MyIdx;
        this.IsMyTurn = gi.CurrentPlayerIdx == this.MyIdx;
        this.Token = gi.RowVersion;
    }

    public string RoomName { get; set; }

    public Dictionary<string, object> ClientData { get; set; }

    public Dictionary<string, object> MmData { get; set; }

    public bool IsEnded { get; set; }
    public int MyIdx { get; set; }
    public bool IsMyTurn { get; set; }
    public bool IsMyWin { get; set; }

    public string Token { get; set; }

    public override string PlayerSanity
    {
        get
        {
            // Sanity for the local player; an index other than 1 reads player 2's value.
            return GetSanityByIndex(this.MyIdx == 1 ? 1 : 2).ToString();
        }
    }

    public override string OpponentSanity
    {
        get
        {
            return GetSanityByIndex(this.MyIdx == 1 ? 2 : 1).ToString();
        }
    }

    public override int PlayerSanityInt
    {
        get
        {
            return GetSanityByIndex(this.MyIdx == 1 ? 1 : 2);
        }
    }

    public override int OpponentSanityInt
    {
        get
        {
            return GetSanityByIndex(this.MyIdx == 1 ? 2 : 1);
        }
    }

    /// <summary>
    /// Reads "P1Sanity" or "P2Sanity" from the client data, for example idx 2 gives "P2Sanity". The
    /// stored value must be a boxed Int64 or the cast throws, and a missing key gives 50.
    /// </summary>
    int GetSanityByIndex(int idx)
    {
        string key = string.Format("P{0}Sanity", idx);
        return this.ClientData.ContainsKey(key) ? (int)((Int64)ClientData[key]) : 50;
    }

    public override NetworkGameStatus Status
    {
        get
        {
            // The end state is checked before the turn, so an ended game is always Won or Lost
            // whatever IsMyTurn says.
            if (this.IsEnded && this.IsMyWin)
            {
                return NetworkGameStatus.Won;
            }
            else if (this.IsEnded && !this.IsMyWin)
            {
                return NetworkGameStatus.Lost;
            }
            else if (!this.IsMyTurn)
            {
                return NetworkGameStatus.WaitTurn;
            }
            else
            {
                return NetworkGameStatus.YourTurn;
            }
        }
    }

    public string Description
    {
        get
        {
            return string.Format("{0} vs {1}", this.Players[0].Name, this.Players[1].Name);
        }
    }

    public override string VsText
    {
        get
        {
            // Shows player 2's name unless the logged-in username equals it, in which case player
            // 1's name is shown.
            NetworkGamePlayer p = Players[1];

            if (LoginInfo.Instance.Username == Players[1].Name)
            {
                p = Players[0];
            }

            return string.Format("vs\n{0}", p.Name);
        }
    }
}

public class NetworkGameCustomField
{
    public int p1sanity;

    public int p2sanity;
}
