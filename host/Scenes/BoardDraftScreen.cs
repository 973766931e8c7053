using epic.darkdraft;
using qualenia.cardsystem;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    /// <summary>
    /// "DraftBoard2", the dark draft level: the packs and drafted piles of both sides, the pick
    /// (select cards, then Submit), the round counters, the lists of passed, burned and drafted
    /// cards, and the network side of online drafts.
    /// </summary>
    public static class BoardDraftScreen
    {
        public static void Register()
        {
            SceneManager.RegisterScene("DraftBoard2", Build);
        }

        public static void Build()
        {
            var kit = new BoardKit();
            var screen = kit.Screen("DraftBoard", Nav2ScreenType.Level);
            var draft = kit.Shared(screen.gameObject.AddComponent<DraftViewController>());
            kit.LeaveUnset(draft, "aiDebuggerPrefab");

            var modes = kit.Shared<InputModeBehaviour>("InputModes");
            kit.Shared(modes.gameObject.AddComponent<com.belvaro.QualeniaAnimController>());

            // The board: counters, both sides' piles, and what is shown while picking.
            var board = Obj("Board");
            draft.Set("baseUiElements", board);
            draft.Set("oppNameText", Text("Opponent", board.transform));
            draft.Set("roundText", Text("Round", board.transform));
            draft.Set("draftedCountText", Text("DraftedCount", board.transform));

            var cards = kit.Shared<DraftCardController>("Cards");
            foreach (var (field, name, label) in new[] {
                ("oppHand", "OppHand", "Opponent's pack"), ("oppDeck", "OppDrafted", "Opponent's drafted cards"),
                ("passScroller", "Passed", "Passed"), ("burnScroller", "Burned", "Burned"),
                ("myHand", "Hand", "Your pack: click the cards to pick, then Submit"), ("myDeck", "Drafted", "Your drafted cards") })
            {
                var pile = Add<QualeniaBaseScroller>(name, cards.transform);
                pile.gameObject.AddComponent<TextMeshProUGUI>().text = label;
                cards.Set(field, pile);
            }
            var card = CardPrefab(kit);
            cards.Set("cardFab", card);

            var lists = Obj("Lists");
            draft.Set("standardUiInputs", lists);
            draft.Set("passedButton", Button("PassedCards", lists.transform, null, "Passed cards"));
            draft.Set("burnedButton", Button("BurnedCards", lists.transform, null, "Burned cards"));
            draft.Set("draftedButton", Button("DraftedCards", lists.transform, null, "Drafted cards"));

            var pick = kit.Shared<DraftStandardInputView>("Pick");
            pick.submitButton = Button("Submit", pick.transform, null, "Submit");
            pick.baseUiElements = board;
            pick.standardUiInputs = lists;
            pick.selectedGlow = Resources.NewPrefab("Glow");
            pick.selectedGlow.AddComponent<TextMeshProUGUI>().text = "picked";
            var timer = kit.Shared<DraftTimer>("Timer", pick.transform);
            timer.text = Text("TimeLeft", timer.transform);
            pick.timerView = timer.gameObject;

            var nextGame = Button("NextGame", board.transform, null, "Next online game");
            draft.Set("nextGameButton", nextGame);
            var back = Button("Back", board.transform, screen.PopScreen, "Back");
            draft.Set("backButton", back);

            // What the picks and lists open: a card zoomed, a list of cards, a message, a wait.
            var zoom = kit.Shared<DraftZoomCardView>("Zoom");
            zoom.Set("exitButtons", new[] { Button("CloseZoom", zoom.transform, null, "Close") });
            zoom.Set("cardFab", card);
            zoom.Set("cardsParent", Obj("ZoomedCards", zoom.transform).transform);

            // The list's title shows on its backdrop, which Show turns on and Close off.
            var list = kit.Shared<DraftCardListView>("CardList");
            var backdrop = Add<FlexEventTrigger>("CloseList", list.transform);
            Text("CloseListLabel", backdrop.transform, "Close");
            list.Set("title", Text("ListTitle", backdrop.transform));
            list.Set("scroller", Add<QualeniaBaseScroller>("ListedCards", list.transform));
            list.Set("cardFab", card);
            list.Set("backdrop", backdrop.gameObject);

            var info = kit.Shared<InfoPopupInputView>("Message");
            info.description = Text("MessageText", info.transform);
            info.button1 = Button("Button1", info.transform, null, "");
            info.button1Text = info.button1.GetComponentInChildren<TextMeshProUGUI>();
            info.button2 = Button("Button2", info.transform, null, "");
            info.button2Text = info.button2.GetComponentInChildren<TextMeshProUGUI>();
            var wait = kit.Shared<WwwCallInputView>("Wait");
            wait.description = Text("WaitText", wait.transform);

            // Online drafts: moves sent and polled over HTTP, pushed over the websocket.
            var net = kit.Shared<DraftNetController>("Net");
            net.Set("_sender", Assets.Call("drafts/send"));
            net.Set("_poller", Assets.Call("drafts/poll"));
            net.Set("webSocketUrl", Assets.WebsocketUrl);
            var sending = Text("Sending", net.transform, "Sending your pick...");
            net.Set("networkActiveObject", sending.gameObject);
            net.Set("_notificationHandler", net.gameObject.AddComponent<QualeniaNotificationHandler>());
            draft.Set("concedeCall", Assets.Call("drafts/concede"));

            kit.FillAll(2);
            kit.CompleteAll(board, lists, card.gameObject, pick.selectedGlow);

            // The views open when their input mode is on top.
            foreach (var view in new Component[] { zoom, info, wait, pick })
            {
                view.gameObject.SetActive(false);
            }
            backdrop.gameObject.SetActive(false);
            sending.gameObject.SetActive(false);
            nextGame.gameObject.SetActive(false);
        }

        /// <summary>
        /// A card of the draft: its face, the highlight it shows when picked, its help (zoom)
        /// button.
        /// </summary>
        private static DraftViewCard CardPrefab(BoardKit kit)
        {
            var prefab = Resources.NewPrefab("DraftCard");
            prefab.AddComponent<Renderer>();
            prefab.AddComponent<FlexEventTrigger>();
            var card = prefab.AddComponent<DraftViewCard>();
            card.Set("highlightPrefabManager", Add<PrefabManager>("Highlight", prefab.transform));
            card.Set("helpButton", Button("Zoom", prefab.transform, null, "?"));
            return card;
        }
    }
}
