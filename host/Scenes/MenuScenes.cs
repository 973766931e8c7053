using qualenia.cardsystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Host.SceneKit;

namespace Host
{
    public static class MenuScenes
    {
        public static void Register()
        {
            SceneManager.RegisterScene("LobbyScreen", () =>
            {
                var root = Obj("Lobby");
                var screen = root.AddComponent<Nav2Screen>();
                screen.NavManager = Assets.Nav;
                var lobby = root.AddComponent<LobbyScreenV2>().Set("screen", screen).Wire();
                Button("VsAi", root.transform, lobby.VsAiClick, "Play vs AI");
                Button("DeckBuilder", root.transform, lobby.DeckBuilderClick, "Deck builder");
                Button("OnlinePlay", root.transform, lobby.OnlinePlayClick, "Play online");
                Button("Quit", root.transform, lobby.QuitClick, "Quit");
            });
        }
    }
}
