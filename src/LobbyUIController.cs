/*
 * Drives the lobby menu: each click handler pushes a screen through the inherited navigation
 * manager, and some first check LoginInfo or show a popup. Online play without a login goes to the
 * login screen with a PopAndPush argument, so LoginUIController.OnLoggedIn can continue to the
 * play screen afterward. Versus-AI play looks for a saved game under a fixed key and offers to
 * resume it; LoadPreviousGame then rebuilds both players and moves to the battle board, saving
 * each move and deleting the save when the game ends.
 */
using UnityEngine;
using System;
using System.Collections;

public class LobbyUIController : BaseUIController
{

    public LobbyPanelsManager panels;

    /// <summary>
    /// Lazily found singleton: the first access searches the scene with FindObjectOfType and caches
    /// the result, which stays null while no instance exists.
    /// </summary>
    private static LobbyUIController _instance;
    public static LobbyUIController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<LobbyUIController>();
            }
            return _instance;
        }
    }

    void Start()
    {
    }

    public void PlayOnlineClick()
    {
        if (!LoginInfo.Instance.IsLoggedIn)
        {
            var parameters = new Hashtable();
            // The target screen name travels with the login screen so that, after a successful
            // login, OnLoggedIn goes there instead of returning to the lobby.
            parameters["PopAndPush"] = "PlayOnlineScreen";
            navManager.PushScreen("LoginScreen", parameters);
        }
        else
        {
            navManager.PushScreen("PlayOnlineScreen");
        }
    }

    public void CampaignClick()
    {
        navManager.PushScreen("CampaignScreen");
    }

    public void DeckbuilderClick()
    {
        if (!LoginInfo.Instance.IsLoggedIn)
        {
            var popup = popups.GetPopup("InfoMessagePopup") as InfoMessagePopup;
            popup.SetDescription("Login is required to use DeckBuilder.");
            popup.SetButton("Login", () => navManager.PushScreen("LoginScreen"));
            popups.Show(popup);
            return;
        }

        var decksListPopup = popups.GetPopup("DecksListPopup") as DecksListPopup;
        decksListPopup.SetDeckType(OnlineGameType.Constructed.ToString());
        decksListPopup.SetEditMode(false);
        decksListPopup.SetTitle("Select deck for editing");
        // The chosen deck is tagged with this screen as caller and the Constructed type, the list
        // popup is closed, and the deck is passed to the deck builder as DeckBuilderData.
        decksListPopup.deckSelectedAction = (deck) =>
        {
            com.belvaro.QualeniaLogger.Log("selected deck to edit " + deck.SlotNumber + " with cards " + deck.DeckCards);
            deck.CallerScreen = "LobbyScreen";
            deck.DeckType = OnlineGameType.Constructed;

            var editDeckParameters = new Hashtable();
            editDeckParameters["DeckBuilderData"] = deck;
            popups.Close(decksListPopup);
            navManager.PushScreen("DeckBuilderScreen", editDeckParameters);
        };

        // Selecting and editing a deck both run the same deck builder flow.
        decksListPopup.deckToEditAction = decksListPopup.deckSelectedAction;

        popups.Show(decksListPopup);
    }

    public void VsAiClick()
    {
        AiSaveGame game = null;
        // An exception while loading is only logged and leaves game null, so it is treated the
        // same as having no saved game.
        try
        {
            game = SaveGameRepository.LoadGame(AI1000SaveGame);
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            Debug.Log(e.StackTrace);
        }

        var pushVsAiScreen = new Action(() =>
        {
            navManager.PushScreen("VSAIScreen");
        });

        if (game != null)
        {
            var popup = popups.GetPopup<InfoMessagePopup>().Value;
            popup.SetButton("Yes, resume", () =>
            {
                LoadPreviousGame(game);
            });
            // Declining deletes the save under the same key before a new game screen is opened.
            popup.SetButton2("Do not resume", () =>
            {
                SaveGameRepository.DeleteGame(AI1000SaveGame);
                pushVsAiScreen();
            });
            popup.SetDescription("You have previous game in progress.\nDo you wish to resume it?");
            popups.Show(popup);
        }
        else
        {
            pushVsAiScreen();
        }
    }

    private const string AI1000SaveGame = "lastvsaigame";

    private void LoadPreviousGame(AiSaveGame game)
    {
        var parameters = new Hashtable();
        // Avatar and playmat come from the profile only when logged in; otherwise fixed default
        // names are used.
        var humanPlayer = new Infrastructure.AiGamePlayer("Player", LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserAvatar : "MurderousNecromancer",
            LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserPlaymat : "good1", 30, new DeckOptions(game.P1Deck), false);

        var aiPlayer = new Infrastructure.AiGamePlayer("Ai", "Succubus", "good1", 30, new DeckOptions(game.P2Deck), true);
        // Each move is passed to SaveMove under the same key, and the game-end callback deletes
        // that save, so a finished game is not offered for resuming.
        var start = new Infrastructure.StartAiApi(game, humanPlayer, aiPlayer, (move) =>
            {
                SaveGameRepository.SaveMove(AI1000SaveGame, move);
            }, (winnerIdx, reason) =>
            {
                SaveGameRepository.DeleteGame(AI1000SaveGame);
            }, true);
        parameters["start"] = start;
        // Uses PopAndPushScreen, unlike the other handlers here, which all use PushScreen.
        navManager.PopAndPushScreen("BattleBoard", parameters);
    }

    public void HowToPlayClick()
    {
        navManager.PushScreen("TutorialStart");
    }

    public void SettingsClick()
    {
        navManager.PushScreen("SettingsScreen");
    }

    public void QuitClick()
    {
        Action yes = () =>
        {
            Application.Quit();
        };
        ConfirmPopup popup = popups.GetPopup("ConfirmPopup") as ConfirmPopup;
        // Quitting happens only through the yes callback.
        popup.Init(this, "Are you sure you want to quit the game?", yes, null);
        popup.ShowInstantly();
    }

    public override void Update()
    {
        // On Android the back button arrives as Escape; GetKey is true on every frame the key is
        // held, so QuitClick is called on each of those frames.
        if (Application.platform == RuntimePlatform.Android && Input.GetKey(KeyCode.Escape))
        {
            QuitClick();
        }
    }
}
