/*
 * Contains the main online screen controller, whose methods push named screens through navManager,
 * and a helper that maps game-type names to OnlineGameType. The dark draft screen receives its
 * game data as a JSON string under the "game" key.
 */
using System;
using System.Collections;
using EpicCardsShared;
using Newtonsoft.Json.Linq;
using UnityEngine;


public static class OnlineGameTypeHelper {

    /// <summary>
    /// Matching ignores case, e.g. "DarkDraft" returns DarkDraft. Any other name throws
    /// ArgumentException carrying the input, and a null input throws NullReferenceException.
    /// </summary>
    public static OnlineGameType Parse(string s) {
        string nameLower = s.ToLowerInvariant();
        if (nameLower == "random30") return OnlineGameType.Random30;
        if (nameLower == "beginner") return OnlineGameType.Beginner;
        if (nameLower == "constructed") return OnlineGameType.Constructed;
        if (nameLower == "sealed") return OnlineGameType.Sealed;
        if (nameLower == "darkdraft") return OnlineGameType.DarkDraft;
        throw new ArgumentException(s);
    }

}

public class PlayOnlineUIController : BaseUIController {

    private static PlayOnlineUIController _instance;
    public PlayOnlinePanelsManager panels;

    /// <summary>
    /// Lazy lookup that searches the scene on first access and repeats the search while no instance
    /// is found.
    /// </summary>
    public static PlayOnlineUIController Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<PlayOnlineUIController>();
            }
            return _instance;
        }
    }

    public void StartChallengeClick() {
        navManager.PushScreen("ChallengeScreen");
    }

    public void OpenTournamnets() {
        navManager.PushScreen("Tournaments");
    }

    public void OpenProfileScreen() {
        navManager.PushScreen("ProfileScreen");
    }

    public void OpenNewGameScreen() {
        navManager.PushScreen("PlayOnlineNewGameScreen");
    }

    public void OpenDarkDraftBoardScreen(JToken game) {
        var ht = new Hashtable();
        // The token is passed as serialized text, so the receiving screen has to parse it again.
        ht.Add("game", game.ToString());
        navManager.PushScreen("DarkDraft_Refactored", ht);
    }

}
