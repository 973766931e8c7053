/*
 * Base class for a listed network game: its id, age in seconds, two player slots and a status that
 * subclasses supply. NeedAction is true for None or YourTurn. The sanity getters return empty or
 * zero unless a subclass overrides them.
 */
using System.Collections.Generic;
using EpicServerCore;
using Newtonsoft.Json;

public abstract class NetworkGameBase {
    public int Id { get; set; }
    public int SecondsAgo { get; set; }
    public NetworkGamePlayer[] Players = new NetworkGamePlayer[2];

    public NetworkGamePlayer InputPlayer;

    public abstract NetworkGameStatus Status { get; }

    public bool NeedAction
    {
        get { return Status == NetworkGameStatus.None || Status == NetworkGameStatus.YourTurn; }
    }

    public virtual string PlayerSanity
    {
        get
        {
            return string.Empty;
        }
    }

    public virtual string OpponentSanity
    {
        get
        {
            return string.Empty;
        }
    }

    public virtual int PlayerSanityInt
    {
        get
        {
            return 0;
        }
    }

    public virtual int OpponentSanityInt
    {
        get
        {
            return 0;
        }
    }

    public int PlayerIdx
    {
        get {
            // Returns 1 when the logged-in username matches the first player's name and 2
            // otherwise, so it counts from 1, unlike the Players array.
            return LoginInfo.Instance.Username == Players[0].Name ? 1 : 2;
        }
    }

    public abstract string VsText { get; }

    protected Dictionary<string, object> parsejson(string s) {
        // Null or empty input returns an empty dictionary instead of being passed to Json.NET.
        if (string.IsNullOrEmpty(s)) {
            return new Dictionary<string, object>();
        }
        return JsonConvert.DeserializeObject<Dictionary<string, object>>(s);
    }
}
