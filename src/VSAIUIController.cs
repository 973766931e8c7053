/*
 * Runs the versus-AI screen: keeps one of three mode panels visible, remembers the chosen panel in
 * PlayerPrefs, and starts AI matches. Beginner, random and constructed starts each produce two
 * arrays of card names, one entry per copy, and hand them to StartAi. StartAi resolves the names
 * against CardsDB and records a save entry under lastvsaigame. It wires the move and end callbacks
 * to the save repository and replaces the current screen with BattleBoard. VSAIStartPoint calls
 * Init on Start to show the first panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EpicCardsShared;
using Newtonsoft.Json;
using Newtonsoft.Json.Utilities;
using TMPro;
using UnityEngine;
using System.Linq;
using com.belvaro;

public class VSAIUIController : BaseUIController
{
    private static VSAIUIController _instance;

    public VSAIPanelsManager panels;
    public TextMeshProUGUI titleText;

    public OnlineTabButtonManager beginnerTab;
    public OnlineTabButtonManager limitedTab;
    public OnlineTabButtonManager constructedTab;

    /// <summary>
    /// One of beginner, limited or constructed; UpdatePanelsView logs a warning for anything else.
    /// </summary>
    private string _currentPanel;

    private string[] ais = new string[] { "evil", "sage", "good", "wild" };

    public static VSAIUIController Instance
    {
        get {
            if (_instance == null)
            {
                _instance = FindObjectOfType<VSAIUIController>();
            }
            return _instance;
        }
    }

    public void Init()
    {
        _currentPanel = "beginner";
        // The saved panel is honoured only when CoreSet is owned; otherwise beginner is shown.
        if (Purchases.LoadPurchases().Contains(PurchaseEnum.CoreSet) && PlayerPrefs.HasKey("vsai_default_panel"))
        {
            _currentPanel = PlayerPrefs.GetString("vsai_default_panel");
        }
        UpdatePanelsView();
    }

    public void ShowPanel(string name)
    {
        _currentPanel = name;
        UpdatePanelsView();
        
        // The name is persisted as given, even if UpdatePanelsView does not recognise it.
        PlayerPrefs.SetString("vsai_default_panel", name);
        PlayerPrefs.Save();
    }

    public void BeginnerGameStart(string deckName)
    {
        var deckRes = Resources.Load<TextAsset>($"Decks/beginner_{deckName}");
        var enemyDecks = new string[] { "good", "evil", "sage", "wild" };
        // Random.Range with int bounds excludes the upper bound, so the index runs from 0 to 3.
        var enemyRes = Resources.Load<TextAsset>($"Decks/beginner_{enemyDecks[UnityEngine.Random.Range(0, enemyDecks.Length)]}");

        // A missing resource shows an error popup, and no match starts.
        if (deckRes == null || enemyRes == null)
        {
            var infoPopops = popups.GetPopup<InfoMessagePopup>();
            infoPopops.MatchAction(popup =>
            {
                popup.SetDescription($"Error! Deck is not found!");
                popup.SetButton("OK", () =>
                {
                    popups.Close(popup);
                });
                popups.Show(popup, false);
            }, () => {
                QualeniaLogger.LogError("[BeginnerGameStart] cannot find InfoMessagePopup");
            });

            return;
        }

        var deck1 = DeckValidator.DeckFromString(deckRes.ToString());
        var deck2 = DeckValidator.DeckFromString(enemyRes.ToString());
        // Each item expands to Count copies of its name, e.g. 3 of a card gives three entries.
        StartAi(navManager, deck1.Items.SelectMany(c => Enumerable.Repeat(c.Name, c.Count)).ToArray(), deck2.Items.SelectMany(c => Enumerable.Repeat(c.Name, c.Count)).ToArray());
    }

    public void RandomGameStart(int randomMode)
    {
        var dbLoader = new UnityXmlLoader();
        var repo = new DeckCardsRepository(dbLoader, "");
        // Draws twice randomMode cards; e.g. randomMode 20 gives 40, the first 20 for the player
        // and the next 20 for the AI.
        var cards = CommonUtils.ShuffleList(repo.GetRandomCards(randomMode*2)) as List<string>;
        StartAi(navManager, cards.Take(randomMode).ToArray(), cards.Skip(randomMode).Take(randomMode).ToArray());
    }

    public void DarkDraftGameStart()
    {
        var navManager = this.navManager;
    }

    public void ConstructedGameClick()
    {
        // Without a logged-in profile, a popup offers a Login button that pushes LoginScreen, and
        // deck selection is skipped.
        if (LoginInfo.Instance == null || !LoginInfo.Instance.IsLoggedIn)
        {
            var infoPopops = popups.GetPopup<InfoMessagePopup>();
            infoPopops.MatchAction(popup =>
            {
                popup.SetButton("Login", () =>
                {
                    
                    navManager.PushScreen("LoginScreen");
                });
                popup.SetDescription($"Login is required to play this game mode.");
                this.popups.Show(popup, false);
            });
            return;
        }

        popups.GetPopup<DecksListPopup>().MatchAction(decksPopup =>
        {
            decksPopup.SetEditMode(false);
            decksPopup.SetDeckType(OnlineGameType.Constructed.ToString());
            decksPopup.SetTitle("Select your deck");
            // The same popup is used twice: the first choice is validated, then the popup is
            // closed, retitled, given a new selection action and shown again for the AI deck.
            Action<DeckBuilder.DeckBuilderData> action = (d1Data) =>
            {
                DeckValidateAction(d1Data, d1v =>
                {
                    popups.Close(decksPopup);
                    decksPopup.SetEditMode(false);
                    decksPopup.SetDeckType(OnlineGameType.Constructed.ToString());
                    decksPopup.SetTitle("Select deck for AI opponent");
                    decksPopup.deckSelectedAction = (d2Data) =>
                    {
                        DeckValidateAction(d2Data, d2v =>
                        {
                            // Both deck selections are expanded only once the second deck passes
                            // validation.
                            StartAi(navManager, DeckDataToArray(d1Data), DeckDataToArray(d2Data));
                        })(d2Data);
                    };
                    this.popups.Show(decksPopup, false);
                })(d1Data);
            };
            decksPopup.deckSelectedAction = action;
            this.popups.Show(decksPopup, false);
        });
    }

    /// <summary>
    /// Validation runs when this method is called, not when the returned action runs. A passing
    /// deck returns onSuccess; otherwise the returned action shows an error popup.
    /// </summary>
    private Action<DeckBuilder.DeckBuilderData> DeckValidateAction(DeckBuilder.DeckBuilderData data,
        Action<DeckBuilder.DeckBuilderData> onSuccess)
    {
        var cardsDbText = Resources.Load<TextAsset>("CardsDB").text;
        var checkResult = DeckValidator.Validate(data.DeckCards, cardsDbText);
        if (checkResult.Ok)
        {
            return onSuccess;
        }

        return d =>
        {
            popups.GetPopup<InfoMessagePopup>().MatchAction(p =>
            {
                p.SetButton("Ok", () => { popups.Close(p); });
                // Only the last two errors are shown; with errors a, b, c, Skip(1) leaves b and c
                // joined as "b." then "c". Mathf.Max keeps the skip count at 0 for shorter lists.
                p.SetDescription("Selected deck is not valid.\n" + checkResult.Errors
                    .Skip(Mathf.Max(0, checkResult.Errors.Count - 2))
                    .Aggregate((s1, s2) => $"{s1}.\n{s2}"));
                popups.Show(p, false);
            });
        };
    }

    private string[] DeckDataToArray(DeckBuilder.DeckBuilderData deckData)
    {
        var resList = new List<string>();
        var deck = DeckValidator.DeckFromString(deckData.DeckCards);
        deck.Items.ForEach(item =>
        {
            for (int i = 0; i < item.Count; ++i)
            {
                resList.Add(item.Name);
            }
        });
        return resList.ToArray();
    }

    private static void StartAi(UiNavManager navManager, string[] p1Deck, string[] p2Deck)
    {
        var dbRes = Resources.Load<TextAsset>("CardsDB");
        var cards = JsonConvert.DeserializeObject<DbCard[]>(dbRes.ToString());
        // ToDictionary throws on a repeated stringId, and the lookups below throw
        // KeyNotFoundException for a name missing from CardsDB.
        var cardMap = cards.ToDictionary(dbc => dbc.stringId);

        var player1DeckCards = p1Deck.Select(c => cardMap[c]).ToList();
        var player2DeckCards = p2Deck.Select(c => cardMap[c]).ToList();

        var p1DeckJson = Deck.ToJson(Deck.FromSet(player1DeckCards));
        var p2DeckJson = Deck.ToJson(Deck.FromSet(player2DeckCards));

        // A logged-in player gets their profile avatar and playmat; otherwise fixed defaults are
        // used.
        var player1 = new Infrastructure.AiGamePlayer(
                "Player",
                LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserAvatar : "MurderousNecromancer",
                LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserPlaymat : "good1",
                30, new DeckOptions(p1DeckJson), false);

        var player2 = new Infrastructure.AiGamePlayer(
                "Ai",
                "Succubus",
                "good1",
                30, new DeckOptions(p2DeckJson), true);
        
        Action<EpicServerCore.GameMove> onMove = (move) =>
        {
            SaveGameRepository.SaveMove("lastvsaigame", move);
        };
        Action<int, EpicServerCore.EndGameReason> onEnd = (winnerId, endReason) =>
        {
            SaveGameRepository.DeleteGame("lastvsaigame");
        };
        // Casting Ticks to int keeps only the low 32 bits, so the seed can be negative.
        var seed = (int) System.DateTime.Now.Ticks;
        // The save entry holds the seed and both deck JSONs; onMove appends each move to it and
        // onEnd deletes it.
        SaveGameRepository.SaveGame("lastvsaigame",
            new AiSaveGame()
            {
                Seed = seed,
                P1Deck = p1DeckJson,
                P2Deck = p2DeckJson
            });
        var aiGameApi = new Infrastructure.StartAiApi(seed, player1, player2, onMove, onEnd, true);

        aiGameApi.Debug = false;
        var args = new Hashtable();
        args["start"] = aiGameApi;
        navManager.PopAndPushScreen( "BattleBoard", args, 1);
    }

    private void UpdatePanelsView()
    {
        // All panels and tabs are switched off first, so an unrecognised name leaves none shown.
        panels.beginnerPanel.SetActive(false);
        panels.limitedPanel.SetActive(false);
        panels.constructedPanel.SetActive(false);

        beginnerTab.SetOff();
        limitedTab.SetOff();
        constructedTab.SetOff();
        
        switch (_currentPanel)
        {
            case "beginner":
                beginnerTab.SetOn();
                panels.beginnerPanel.SetActive(true);
                break;
            case "limited":
                limitedTab.SetOn();
                panels.limitedPanel.SetActive(true);
                break;
            case "constructed":
                constructedTab.SetOn();
                panels.constructedPanel.SetActive(true);
                break;
            default:
                QualeniaLogger.LogWarning($"[UpdatePanelsView] do not understand 'currentPanel' value [{_currentPanel}]");
                break;
        }
    }
}
