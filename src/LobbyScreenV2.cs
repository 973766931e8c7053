/*
 * Handles the lobby buttons for the deck builder, online play, vs-AI and quit. The vs-AI path
 * looks for a saved game under "lastvsaigame" and either resumes it through StartAiApi, which
 * keeps that save updated move by move, or starts a new game.
 */
using System;
using DeckBuilder;
using EpicServerCore;
using Infrastructure;
using UnityEngine;
using qualenia.cardsystem;

public class LobbyScreenV2 : MonoBehaviour
{
    [SerializeField] private Nav2Screen screen;
    [SerializeField] private InfoPopupV2 infoPopup;
    [SerializeField] private BackdropFader fader;

    private void DeckSelected(DeckBuilderData dbData)
    {
        DeckBuilderManager.InitDeckBuilder(screen, dbData, 0);
    }

    public void DeckBuilderClick()
    {
        // No callback is passed, so picking a deck opens the deck builder only when that deck is
        // editable.
        ListDecksV2.SelectDeck(screen, allowEdit: true);
    }

    public void OnlinePlayClick()
    {
        PlayOnlineManager.OpenPlayOnline(screen, this.gameObject.scene);
    }

    public void VsAiClick()
    {
        AiSaveGame lastAi = null;
        // A failed load is logged and treated as no saved game, so a new game starts.
        try
        {
            lastAi = SaveGameRepository.LoadGame("lastvsaigame");
        }
        catch (Exception e)
        {
            Debug.LogWarning(e.Message);
            Debug.LogWarning(e.StackTrace);
        }

        var pushVsAiScreen = new Action(() =>
        {
            screen.PushScreen("VSAITest");
        });

        if (lastAi != null)
        {
            infoPopup.Show(string.Empty,
                "You have previous game in progress.\nDo you wish to resume it?",
                "Yes, resume", () => { LoadPreviousGame(lastAi); },

                "Do not resume",
                () =>
                {
                    // The save is deleted first so the resume prompt does not appear on the next
                    // visit.
                    SaveGameRepository.DeleteGame("lastvsaigame");
                    pushVsAiScreen();
                }
            );
        }
        else
        {
            pushVsAiScreen();
        }
    }

    private void LoadPreviousGame(AiSaveGame game)
    {
        // Uses the profile avatar and playmat when logged in, and fixed defaults otherwise.
        AiGamePlayer player1 = new AiGamePlayer("Player",
            LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserAvatar : "MurderousNecromancer",
            LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserPlaymat : "good1",
            30, new DeckOptions(game.P1Deck), false);

        AiGamePlayer player2 = new AiGamePlayer("Ai", "Succubus", "good1",
            30, new DeckOptions(game.P2Deck), true);

        // Each move is saved under the same key as it happens, and the save is deleted when the
        // game ends, so an unfinished game can be resumed later.
        var start = new StartAiApi(
            game,
            player1,
            player2,
            move => { SaveGameRepository.SaveMove("lastvsaigame", move); },
            (winndeIdx, reason) => { SaveGameRepository.DeleteGame("lastvsaigame"); },
            true
        );

        fader.FadeOut(() => { BattleboardUIController.StartBoard(screen, start); });
    }

    public void QuitClick()
    {
        // The first button, "No", only closes the popup, and the second, "Yes", quits the
        // application.
        infoPopup.Show(string.Empty, "Are you sure you want to quit the game?",
            "No", () => { infoPopup.Close(); },
            "Yes", Application.Quit
        );
    }
}
