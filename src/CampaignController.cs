/*
 * Runs a campaign session from a single scene instance. Init either restores the campaign from its
 * saved progress string or generates a new one from a map text asset plus a random 30-card deck,
 * then starts the map manager and loads the encounter scripts. Clicking a point of interest opens
 * the cutscene for the current point or moves along a road to a neighbour. StartEncounter builds
 * an AI game, resuming the stored "campaigngame" save when the point already names that encounter,
 * and pushes the battle screen. Changes to the current point go through UpdateCurrentPOI, which
 * writes the whole campaign back to prefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EpicCampaignCore;
using EpicCardsShared;
using EpicServerCore;
using com.belvaro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Infrastructure;
using Newtonsoft.Json;

public class CampaignController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the map manager and the start point reach the controller through this field.
    /// </summary>
    public static CampaignController Instance;
    [SerializeField]
    private CampaignUIController uiController;

    /// <summary>
    /// Filled by InitEncounters and searched by GetEncounter; it stays null until Init reaches that
    /// step.
    /// </summary>
    private List<CardScriptData> _encounters;

    public List<CardScriptData> EncountersList { get { return _encounters; } }

    public Campaign campaign;

    /// <summary>
    /// Ids are stored as floats in prefs but used as integers, for example in resource paths such
    /// as CampaignsMaps/Campaign01Map01.
    /// </summary>
    private PrefFloat _campaignId;
    private PrefFloat _mapId;

    /// <summary>
    /// The cast truncates before two-digit formatting, so 1 gives "01" and 2.7 gives "02".
    /// </summary>
    public string CampaignId { get { return ((int)_campaignId.Value).ToString("D2"); } }
    public string MapId { get { return ((int)_mapId.Value).ToString("D2"); } }

    public CampaignMapManager campaignMapManager;

    /// <summary>
    /// Carries "won" or "lost" from the battle's end callback back to the map, where
    /// ProcessCurrentPoi copies it into the current point and clears it.
    /// </summary>
    public PrefString lastEncounterResult;
    public PrefString campaignDeck;
    /// <summary>
    /// Holds the output of Campaign.SaveCampaign; an empty value makes Init generate a new
    /// campaign.
    /// </summary>
    private PrefString _currentMapProgress;

    /// <summary>
    /// Set to true when the work-in-progress popup is shown, so the popup appears only while the
    /// flag is false.
    /// </summary>
    private PrefBool _warningMessageShowed;

    // Use this for initialization
	void Awake ()
	{
	    // Assigned in Awake so that it exists before any Start method runs, including the one that
	    // calls Init.
	    Instance = this;
	}

    /// <summary>
    /// Must run before the other public methods, because it creates the pref wrappers, the campaign
    /// and the encounter list. The map coroutine runs only up to its first yield when it is
    /// started, so InitEncounters finishes before the map's ProcessCurrentPoi. That matters because
    /// ProcessCurrentPoi may call StartEncounter, which looks up encounters.
    /// </summary>
    public void Init()
    {
        _warningMessageShowed = new PrefBool("campaign.alphaWarningMessage", true, false);
        _campaignId = new PrefFloat("campaign.id", true, 0);
        _mapId = new PrefFloat("campaign.mapid", true, 0);
        _currentMapProgress = new PrefString("campaign.mapprogress", true);

        //stupid prefs have ZERO for first int value -facepalm
        if (_campaignId.Value < 1)
        {
            // An unset pref reads as 0, but the map resource paths need ids of at least 1, so the
            // value is raised to 1 and saved right away.
            _campaignId.Value = 1.0f;
            PlayerPrefs.Save();
        }
        if (_mapId.Value < 1)
        {
            _mapId.Value = 1.0f;
            PlayerPrefs.Save();
        }

        lastEncounterResult = new PrefString("encounter.result", true);
        campaignDeck = new PrefString("campaign.deck", true);

        //get campaign
        if (!String.IsNullOrEmpty(_currentMapProgress.StringValue))
        {
            QualeniaLogger.Log("this._currentMapProgress.StringValue = " + _currentMapProgress.StringValue);

            try
            {
                // If loading fails, RestartCampaign wipes the progress and reloads the scene, and
                // Init returns without starting the map or loading encounters.
                campaign = Campaign.LoadCampaign(_currentMapProgress.StringValue);   
            }
            catch (Exception e)
            {
                QualeniaLogger.LogError(e.Message);
                RestartCampaign();
                return;
            }
            
        }
        else
        {
            // The text of the map asset for the current ids is handed to CampaignGenerator. The
            // new campaign reaches prefs only when a later UpdateCurrentPOI or MoveToNewPOI call
            // saves it.
            string text = Resources.Load<TextAsset>(string.Format("CampaignsMaps/Campaign{0}Map{1}", CampaignId, MapId)).ToString();
            
            CampaignGenerator generator = new CampaignGenerator(text);
            campaign = generator.Generate();

            //add deck to campaign
            GenerateCampaignDeck();

            //show warning message
            if (!_warningMessageShowed.Value)
            {
                // The flag is set before the popup opens, so the popup shows at most once per
                // stored flag.
                _warningMessageShowed.Value = true;
                InfoMessagePopup popup = uiController.popups.GetPopup("InfoMessagePopup") as InfoMessagePopup;
                popup.SetTitle("WORK IN PROGRESS!");
                popup.SetDescription("The campaign is one of the parts in this app that we will be doing some major work on during the closed beta. For now, you can roam around and defeat encounters. After future updates, you will be able to find treasures, get rewards for defeating enemies, upgrade your deck, and explore more maps.");
                popup.SetButtonText("OK");
                // The only button closes the popup through the same popups manager that opened it.
                popup.SetButtonAction(() => { uiController.popups.Close(popup); });
                uiController.popups.Show(popup);
            }
        }
        //show map
        StartCoroutine(campaignMapManager.Init());

        //init encounters
        InitEncounters();
    }

    /// <summary>
    /// Returns the battle stored under "campaigngame"; the map manager uses it to detect a battle
    /// that was left unfinished.
    /// </summary>
    public AiSaveGame GetLastEncounterState()
    {
        return SaveGameRepository.LoadGame("campaigngame");
    }

    //id = id poi
    public void POIClick(int id)
    {
        // Clicking the current point opens its cutscene. Clicking any other point moves there only
        // if a road joins the two points; otherwise the click is just logged.
        PointOfInterest currentPoi = campaignMapManager.GetCurrentPOI();

        if (currentPoi.Id == id)
        {
            //if this is first time user come to this poi, need to add null data
            if (currentPoi.Content.EncounterData == null)
            {
                // On the first visit the point gets encounter data with result "Open" and is
                // saved. After a reload, ProcessCurrentPoi sees "Open" and calls POIClick again,
                // which shows the cutscene again.
                PoiEncounterData pod = new PoiEncounterData();
                pod = pod.SetResult("Open");
                currentPoi = currentPoi.SetPoiContent(currentPoi.Content.SetEncounterData(pod));
                UpdateCurrentPOI(currentPoi);
            }

            uiController.panels.cutscenePanel.Show(currentPoi);
        }
        else
        {
            if (campaignMapManager.HasRoadToPOI(id))
            {
                // After the move is saved, DoMove animates the marker and ends by calling POIClick
                // with this id. That id is now the current point, so the cutscene opens.
                MoveToNewPOI(id);
            }
            else
            {
                QualeniaLogger.Log("[POIClick] no road to POI " + id);
            }
        }
    }

    public GameObject GetPOIsPrefab()
    {
        // Builds a path such as CampaignsMaps/POIs/POIsC01M01 from the current ids.
        return Resources.Load<GameObject>(string.Format("CampaignsMaps/POIs/POIsC{0}M{1}", CampaignId, MapId));
    }

    public CardScriptData GetEncounter(string id)
    {
        // Linear search that returns the first script whose Id matches; if none matches, it logs a
        // warning and returns null.
        for (int i = 0; i < _encounters.Count; i++)
        {
            if (_encounters[i].Id == id)
            {
                return _encounters[i];
            }
        }
        QualeniaLogger.LogWarning("[GetEncounter] cannot find encounter by id [" + id + "]");
        return null;
    }

    public void StartEncounter(PointOfInterest currentPoi)
    {
        CardScriptData encounter = GetEncounter(currentPoi.Content.EncounterName);
        
        // Ticks are truncated to an int seed, which is stored in a new save so that the battle's
        // starting seed is kept with it.
        int seed = (int) DateTime.Now.Ticks;
        QualeniaRandom rand = new QualeniaRandom(seed);
        AiSaveGame savedGame = null;
        // A battle resumes only when the point's data already names this encounter. Otherwise the
        // data is replaced with this name and result "Started", so a reload during the battle
        // leads ProcessCurrentPoi back into StartEncounter.
        if (currentPoi.Content.EncounterData.EncounterName == encounter.Id)
        {
            savedGame = currentPoi.Content.EncounterData.EncounterState;
        }
        else
        {
            //set new encounter id
            PoiEncounterData pod = new PoiEncounterData();
            pod = pod.SetName(encounter.Id);
            pod = pod.SetResult("Started");
            currentPoi = currentPoi.SetPoiContent(currentPoi.Content.SetEncounterData(pod));
            UpdateCurrentPOI(currentPoi);
            Debug.LogWarning("[StartEncounter] currentPoi.Content.EncounterData.EncounterName = " +
                             currentPoi.Content.EncounterData.EncounterName);
        }
        //get Ai deck
        CardScriptController controllerAi = new CardScriptController(encounter.Id, "Encounters", rand, new UnityXmlLoader());
        // The player's deck comes from the campaignDeck JSON and is not shuffled.
        DeckOptions playerDeckOptions = new DeckOptions(campaignDeck.StringValue) {Shuffle = false};
        DeckOptions aiDeckOptions = controllerAi.AI.Deck;
        

        //fill game settings
        AiGamePlayer player = new AiGamePlayer("Player", LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserAvatar : "MurderousNecromancer", LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserPlaymat : "good1", 30, playerDeckOptions, false);
        // The AI side always uses the same avatar and playmat, and the deck defined by the
        // encounter script.
        AiGamePlayer aiPlayer = new AiGamePlayer("Ai", "Succubus", "good1", 30, aiDeckOptions, true);
        // Each move is added to the "campaigngame" save as it happens.
        Action<GameMove> onMove = move =>
        {
            SaveGameRepository.SaveMove("campaigngame", move);
        };
        // At game end the stored game is deleted. The result is "won" when the winner id matches
        // the local battleboard player's id, and "lost" otherwise.
        Action<int, EndGameReason> onGameEnd = (winnerId, endReason) =>
        {
            //delete game state from data storage
            SaveGameRepository.DeleteGame("campaigngame");

            if (Battleboard.Instance.myPlayer.Player.Id == winnerId)
            {
                lastEncounterResult.StringValue = "won";
            }
            else
            {
                lastEncounterResult.StringValue = "lost";
            }
            
        };
        StartAiApi api;
        // A new battle first writes a save holding the seed and both decks as JSON, so
        // GetLastEncounterState finds it if the scene reloads mid-battle.
        if (savedGame == null)
        {
            SaveGameRepository.SaveGame("campaigngame", new AiSaveGame { Seed = seed, P1Deck = Deck.ToJson(playerDeckOptions.GetDeck(null)), P2Deck = Deck.ToJson(aiDeckOptions.GetDeck(null)) });
            api = new StartAiApi(seed, player, aiPlayer, onMove, onGameEnd, true);
        }
        else
            api = new StartAiApi(savedGame, player, aiPlayer, onMove, onGameEnd, true);

        //go to battlefield screen
        Hashtable ht = new Hashtable();
        ht["start"] = api;
        // The flag is passed as a string in the hashtable given to the battle screen.
        ht["allowLeaving"] = Boolean.FalseString;

        uiController.navManager.PushScreen("BattleBoard", ht);
    }

    /// <summary>
    /// Clears the map progress and the pending result, deletes the stored battle, flushes prefs and
    /// reloads this scene. Init then finds empty progress and generates a fresh campaign and deck.
    /// The campaign id, map id and warning flag are kept.
    /// </summary>
    public void RestartCampaign()
    {
        _currentMapProgress.StringValue = String.Empty;
        lastEncounterResult.StringValue = String.Empty;

        SaveGameRepository.DeleteGame("campaigngame");

        PlayerPrefs.Save();

        SceneManager.LoadScene(gameObject.scene.name); // restart
    }

    /// <summary>
    /// Posts the result as JSON under "CampaignEncounter" only when it is "won" or "lost".
    /// PlayersName stays empty unless the user is logged in.
    /// </summary>
    public void SaveEncounterResult(PointOfInterest poi)
    {
        Dictionary<string, string> strings = new Dictionary<string, string>
        {
            {"CampaignId", CampaignId },
            {"MapId", MapId },
            {"EncounterName",  poi.Content.EncounterData.EncounterName},
            {"EncounterResult", poi.Content.EncounterData.EncounterResult},
            {"PlayersDeck", campaignDeck.StringValue },
            {"PlayersName", string.Empty }
        };

        if (LoginInfo.Instance.IsLoggedIn)
        {
            strings["PlayersName"] = LoginInfo.Instance.Username;
            
        }

        if (poi.Content.EncounterData.EncounterResult == "won")
        {      
            WwwJsonSaver.SaveJsonOnServer(JsonConvert.SerializeObject(strings), "CampaignEncounter");
        }
        else if (poi.Content.EncounterData.EncounterResult == "lost")
        {
            WwwJsonSaver.SaveJsonOnServer(JsonConvert.SerializeObject(strings), "CampaignEncounter");
        }
    }

    /// <summary>
    /// Draws random distinct cards until there are 30, with at most 27 commons and 3 rares and none
    /// of the four excluded ids; other rarities have no cap. The loop exits only at 30, so the pool
    /// must hold enough eligible cards. For example, after 27 commons every further common draw is
    /// skipped.
    /// </summary>
    private void GenerateCampaignDeck()
    {
        List<string> cardIdsNotToUse = new List<string>
        {
          "avenging_angel",
          "thought_plucker",
          "psionic_assault",
          "soul_hunter"
        };

        DeckCardsRepository rep = new DeckCardsRepository(new UnityXmlLoader(), string.Empty);
        List<DbCard> allCards = rep.FilterCards(null);
        List<DbCard> deckCards = new List<DbCard>();

        int commonsCount = 0;
        int raresCount = 0;

        while (deckCards.Count < 30)
        {
            // The integer Range excludes its maximum, so the index runs from 0 to Count-1.
            DbCard card = allCards[UnityEngine.Random.Range(0, allCards.Count)];

            if (commonsCount == 27 && card.rarity == "common")
                continue;

            if (raresCount == 3 && card.rarity == "rare")
                continue;

            if (cardIdsNotToUse.Contains(card.stringId))
                continue;

            // A card that is already in the deck is drawn again rather than added twice.
            if (deckCards.Contains(card))
                continue;

            deckCards.Add(card);

            if (card.rarity == "common") commonsCount++;           
            if (card.rarity == "rare") raresCount++;
        }

        Dictionary<string,int> deckCardsList = new Dictionary<string, int>();

        deckCards.ForEach(dc =>
        {
            // Each card is stored with a count of 1, and the map is saved as the campaign deck
            // JSON.
            deckCardsList.Add(dc.stringId, 1);
        });

        campaignDeck.StringValue = JsonConvert.SerializeObject(deckCardsList);
    }

    /// <summary>
    /// Swaps the point into the current map and the map into the campaign, keeping the returned
    /// objects. It then serializes the whole campaign into prefs and flushes them.
    /// </summary>
    public void UpdateCurrentPOI(PointOfInterest currentPoi)
    {
        campaign = campaign.SetCurrentMap(campaign.CurrentMap.SetCurrentPOI(currentPoi));
        _currentMapProgress.StringValue = campaign.SaveCampaign();
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Copies the pending battle result into the current point and saves it; the point must already
    /// have encounter data.
    /// </summary>
    public void SetEncounterResult(string setState = "")
    {
        PointOfInterest currentPoi = campaign.CurrentMap.CurrentPOI;

        PoiEncounterData eData = currentPoi.Content.EncounterData;
        eData = eData.SetResult(Instance.lastEncounterResult.StringValue);
        
        currentPoi = currentPoi.SetPoiContent(currentPoi.Content.SetEncounterData(eData));
        UpdateCurrentPOI(currentPoi);
    }

    //id - id of new poi
    private void MoveToNewPOI(int id)
    {
        QualeniaLogger.Log("[MoveToNewPOI] id = " + id);
        
        // The move is persisted before the animation starts, so a reload after this line shows the
        // new position.
        campaign = campaign.SetCurrentMap(campaign.CurrentMap.TakeMove(id));
        _currentMapProgress.StringValue = campaign.SaveCampaign();
        PlayerPrefs.Save();

        StartCoroutine(campaignMapManager.DoMove(id));
    }

    private void InitEncounters()
    {
        // Every TextAsset under Resources/Encounters is loaded, and its file name is used as the
        // script id.
        UnityEngine.Object[] allFiles = Resources.LoadAll("Encounters", typeof (TextAsset));

        _encounters = new List<CardScriptData>();
        QualeniaLogger.Log("encounters = " + allFiles);

        // A single random source is shared by every script being initialised.
        var qualeniaRandom = new QualeniaRandom();

        foreach (var file in allFiles)
        {
            try
            {
                var card = CardScriptController.InitScript(file.name, "Encounters", qualeniaRandom, new UnityXmlLoader());
                _encounters.Add(card);
                QualeniaLogger.Log("encounter.Name = " + card.Name + " || " + card.Id);
            }
            catch (Exception e)
            {
                // Any script that fails to load stops the whole load with a UnityException that
                // wraps the cause.
                throw new UnityException("[CampaignEncounterController] [InitEncounter] Error loading [" + file + "] xml", e);
            }
            
        }
    } 
}
