/*
 * Lobby-scene entry points. Most of them take a single string argument and change saved state:
 * PlayerPrefs keys, the logged-in profile, purchases, or the frame rate. Start defaults DebugInfo
 * to "off", applies the debug-object state, validates saved games and loads the card database from
 * the CardsDB JSON resource. StartRandom30Debug runs a debug AI game saved under the key "test".
 * It resumes that game if it exists; otherwise it starts a new one and saves its seed and decks so
 * a later call can resume it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.belvaro;
using EpicServerCore;
using epicgameserver.epiccardsshared.Profile;
using EpicCardsShared;
using Infrastructure;
using Newtonsoft.Json;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using qualenia.cardsystem;
using Qualenia.Core;
using EpicCampaignCore;

public class LobbyStartPoint : MonoBehaviour
{
    [SerializeField] private Nav2Screen screen;

    void Start()
    {
        if (!PlayerPrefs.HasKey("DebugInfo"))
        {
            PlayerPrefs.SetString("DebugInfo", "off");
        }

        UpdateDebugObjectsState();

        // Runs before the card database is loaded, so it cannot depend on CardDatabase.Cards.
        SaveGameRepository.ValidateStates();

        CardDatabase.Cards =
            JsonConvert.DeserializeObject<DbCard[]>(Resources.Load<TextAsset>("CardsDB").ToString());
    }


    public void StartEncounter(string name)
    {
        // Empties the "encounter.state" key, the same key ResetCampaign clears.
        PrefString prefEncounterState = new PrefString("encounter.state", true);

        prefEncounterState.StringValue = string.Empty;
    }


    public void StartNewEncounter(string name) { StartNewEncounterDo(name); }

    public void StartNewEncounterDebug(string name) { StartNewEncounterDo(name, true); }

    private void StartNewEncounterDo(string name, bool isDebug = false)
    {
        // Empties the "vsai.state" key for both the normal and the debug entry points.
        PrefString prefVsAiState = new PrefString("vsai.state", true);

        prefVsAiState.StringValue = string.Empty;
    }


    public void ShowVersion()
    {
        QualeniaLogger.LogError(string.Format("App version: {0}, Core version: {1}", Application.version,
            EpicConfig.coreVersion));
    }


    public void StartRandom30Debug()
    {
        StartAiApi apiArgs = null;

        // A non-null save means a "test" game is in progress; its stored decks are reused so play
        // resumes with the same cards.
        var aiState = SaveGameRepository.LoadGame("test");

        // Each move is appended to the "test" save, and the save is deleted when the game ends, so
        // the next call starts fresh.
        Action<GameMove> sendMove = (move) => { SaveGameRepository.SaveMove("test", move); };
        Action<int, EndGameReason> sendEnd = (winnerId, endReason) => { SaveGameRepository.DeleteGame("test"); };

        AiGamePlayer p1;
        AiGamePlayer p2;

        if (aiState != null)
        {
            p1 = new AiGamePlayer("Player",
                LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserAvatar : "MurderousNecromancer",
                LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserPlaymat : "good1", 30,
                new DeckOptions(aiState.P1Deck), false);
            p2 = new AiGamePlayer("Ai", "Succubus", "good1", 30,
                new DeckOptions(aiState.P2Deck), true);


            apiArgs = new StartAiApi(aiState, p1, p2, sendMove, sendEnd, true);
        }
        else
        {
            // The card database is reloaded here in case it was not already filled.
            CardDatabase.Cards =
                JsonConvert.DeserializeObject<DbCard[]>(Resources.Load<TextAsset>("CardsDB").ToString());

            int seed = (int) DateTime.Now.Ticks;
            // Shuffles the full card list and keeps 60 cards. Cards 0–29 become the player deck
            // and cards 30–59 the AI deck, so the two decks never share an entry.
            var cardList = CardDatabase.Cards.ToList().ShuffleList().ToList().Take(60).ToList();
            string deckp1 = Deck.ToJson(Deck.FromSet(cardList.Take(30)));
            string deckp2 = Deck.ToJson(Deck.FromSet(cardList.Skip(30).Take(30)));

            p1 = new AiGamePlayer("Player",
                LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserAvatar : "MurderousNecromancer",
                LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserPlaymat : "good1", 30,
                new DeckOptions(deckp1), false);
            p2 = new AiGamePlayer("Ai", "Succubus", "good1", 30, new DeckOptions(deckp2), true);


            // Seed and decks are saved before play starts; the resume branch builds StartAiApi
            // from this save instead of a seed.
            SaveGameRepository.SaveGame("test", new AiSaveGame() {Seed = seed, P1Deck = deckp1, P2Deck = deckp2});

            apiArgs = new StartAiApi(seed, p1, p2, sendMove, sendEnd, true);
            
        }

        apiArgs.Debug = true;
        // Debug is set on the arguments just before they are passed to StartBoard.
        BattleboardUIController.StartBoard(screen, apiArgs, true, 0);
    }

    public void SetOnlineGameDebugMoves(string movesCount)
    {
        QualeniaLogger.Log("[SetOnlineGameDebugMoves] movesCount = " + movesCount);
        // int.Parse throws on non-numeric input, unlike SetFrameRate, which uses TryParse.
        EpicGameController.Instance.onlineGameMovesDebug = int.Parse(movesCount);
    }

    public void ResetCampaign()
    {
        PrefString prefCampaignMapProgress = new PrefString("campaign.mapprogress", true);
        PrefString prefEncounterResult = new PrefString("encounter.result", true);
        PrefString prefEncounterState = new PrefString("encounter.state", true);

        // Deletes the "campaigngame" save and empties three campaign keys; PlayerPrefs.Save then
        // writes the change to disk.
        SaveGameRepository.DeleteGame("campaigngame");
        prefCampaignMapProgress.StringValue = string.Empty;
        prefEncounterResult.StringValue = string.Empty;
        prefEncounterState.StringValue = string.Empty;

        PlayerPrefs.Save();

        QualeniaLogger.Log("ResetCampaign - DONE");
    }

    public void DebugSwitcher(string status)
    {
        if (string.IsNullOrEmpty(status))
        {
            QualeniaLogger.Log("Correct command for debug switching is [debug on] or [debug off]");
            return;
        }

        // Input is trimmed and lowercased, so " ON " is stored as "on". Any other value, such as
        // "yes", counts as off, because UpdateDebugObjectsState tests only for "on".
        PlayerPrefs.SetString("DebugInfo", status.Trim().ToLowerInvariant());
        UpdateDebugObjectsState();
    }

    public void SetFrameRate(string sFR)
    {
        int frame;

        if (int.TryParse(sFR, out frame))
        {
            // The rate is saved first and then applied; input that fails to parse changes neither.
            EpicGameController.SaveFrameRate(frame);
            EpicGameController.SetFrameRate(frame);
        }
        else
        {
            QualeniaLogger.LogWarning("cannot parse '" + sFR + "' to int");
        }
    }

    public void SetAvatar(string avatar)
    {
        var avatars = new List<string>
        {
            "Murderous Necromancer",
            "Succubus",
            "Angel of Death",
            "High King",
            "Angel of Mercy",
            "Gold Dragon",
            "Memory Spirit",
            "Keeper of Secrets",
            "Blue Dragon",
            "Kong",
            "Jungle Queen",
            "Bellowing Minotaur"
        };

        // Names must match exactly, including spaces and case, so "succubus" is rejected and the
        // list is logged joined by ", ".
        if (!avatars.Contains(avatar))
        {
            QualeniaLogger.LogWarning("Possible avatar names: " + avatars.Aggregate((n1, n2) => n1 + ", " + n2));
            return;
        }

        if (LoginInfo.Instance.IsLoggedIn)
        {
            // The profile is edited and written back only when logged in; otherwise it is left
            // untouched and a warning is logged.
            UserProfile profile = LoginInfo.Instance.Profile;
            profile.UserAvatar = avatar;
            LoginInfo.Instance.Profile = profile;
        }
        else
        {
            QualeniaLogger.LogWarning("Not logged in");
        }
    }

    public void ClearExpansionPurchases()
    {
        Purchases.ResetPurchases();
        QualeniaLogger.Log("Local purchases removed");
    }

    public void MakePurchase(string p)
    {
        // Enum.Parse is case-sensitive here and throws for a name that is not a PurchaseEnum
        // member.
        Purchases.SavePurchase((PurchaseEnum) Enum.Parse(typeof(PurchaseEnum), p));
    }

    public void SetPlaymat(string playmat)
    {
        var playmats = new List<string>
        {
            "good1",
            "good2",
            "desert1",
            "evil1",
            "evil2",
            "jungle1",
            "jungle3",
            "snow2",
            "snow3",
            "DesertSands",
            "PackedSnow",
            "BedRock",
            "GreenField"
        };

        if (!playmats.Contains(playmat))
        {
            QualeniaLogger.LogWarning("Possible playmat names: " + playmats.Aggregate((n1, n2) => n1 + ", " + n2));
            return;
        }

        if (LoginInfo.Instance.IsLoggedIn)
        {
            UserProfile profile = LoginInfo.Instance.Profile;
            profile.UserPlaymat = playmat;
            LoginInfo.Instance.Profile = profile;
        }
        else
        {
            QualeniaLogger.LogWarning("Not logged in");
        }
    }

    /// <summary>
    /// Can only switch objects off; turning debug back on does not reactivate a counter hidden
    /// earlier.
    /// </summary>
    private void UpdateDebugObjectsState()
    {
        if (!PlayerPrefs.HasKey("DebugInfo"))
        {
            return;
        }

        bool debugSwitchedOn = false;

        if (PlayerPrefs.GetString("DebugInfo") == "on")
        {
            debugSwitchedOn = true;
        }

        if (debugSwitchedOn == false)
        {
            // FindObjectsOfType returns active objects only. A development-build object named
            // "FpsCounter(Clone)" is switched off.
            PlatformSpecificObject[] objects = FindObjectsOfType<PlatformSpecificObject>();
            for (var i = 0; i < objects.Length; i++)
            {
                if (objects[i] != null && objects[i].IsDevelopmentBuild && objects[i].gameObject.name == "FpsCounter(Clone)")
                {
                    objects[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
