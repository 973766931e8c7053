using System.Linq;
using qualenia.cardsystem;
using qualenia.uxml;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    /// <summary>
    /// The parts the menu scenes share, as their scene assets hold them: the screen root with its
    /// Nav2Screen, the popups (closed until shown), list pages and the UXML page browser.
    /// </summary>
    public static class MenuKit
    {
        private static UiNavManager _oldNav;

        /// <summary>
        /// The older screens' stack asset (BaseUIController, EpicNotificationsManager and
        /// OnlineInformerManager all point at this one).
        /// </summary>
        public static UiNavManager OldNav => _oldNav != null ? _oldNav : (_oldNav = ScriptableObject.CreateInstance<UiNavManager>());

        /// <summary>
        /// A scene's event system and its root object holding the screen's Nav2Screen and a canvas
        /// group (what the screen's BackdropFader fades).
        /// </summary>
        public static Nav2Screen Screen(string name)
        {
            Obj("EventSystem").AddComponent<EventSystem>();
            var root = Obj(name, null, typeof(RectTransform), typeof(CanvasGroup));
            var screen = root.AddComponent<Nav2Screen>();
            screen.NavManager = Assets.Nav;
            return screen.Wire();
        }

        public static BackdropFader Fader(Nav2Screen screen)
        {
            var fader = screen.gameObject.AddComponent<BackdropFader>();
            fader.RootCanvas = screen.GetComponent<CanvasGroup>();
            return fader;
        }

        public static Button Back(Nav2Screen screen) => Button("Back", screen.transform, screen.PopScreen, "Back");

        /// <summary>
        /// The message popup: a title, a message and two buttons whose captions each Show sets.
        /// </summary>
        public static InfoPopupV2 InfoPopup(Transform parent)
        {
            var go = Obj("InfoPopup", parent);
            var popup = go.AddComponent<InfoPopupV2>()
                .Set("_title", Text("Title", go.transform))
                .Set("_message", Text("Message", go.transform))
                .Set("_button1", CaptionButton("Button1", go.transform))
                .Set("_button2", CaptionButton("Button2", go.transform));
            go.SetActive(false);
            return popup;
        }

        private static ButtonWithTextMesh CaptionButton(string name, Transform parent)
        {
            var button = Add<ButtonWithTextMesh>(name, parent);
            button.textMesh = Text(name + "Label", button.transform);
            return button;
        }

        /// <summary>
        /// The wait popup of a server call, with its cancel button and the popup it reports errors on.
        /// </summary>
        public static WwwCallPopupV2 WwwPopup(Transform parent, InfoPopupV2 info)
        {
            var go = Obj("WaitPopup", parent);
            var popup = go.AddComponent<WwwCallPopupV2>();
            popup.Set("_title", LegacyText("Title", go.transform))
                .Set("_cancelButton", Button("Cancel", go.transform, popup.Cancel, "Cancel"))
                .Set("_infoPopup", info)
                .Set("_canvasGroup", go.AddComponent<CanvasGroup>());
            go.SetActive(false);
            return popup;
        }

        /// <summary>
        /// Both popups of a screen that calls the server.
        /// </summary>
        public static (InfoPopupV2 info, WwwCallPopupV2 wait) Popups(Transform parent)
        {
            var info = InfoPopup(parent);
            return (info, WwwPopup(parent, info));
        }

        public static Text LegacyText(string name, Transform parent, string text = "")
        {
            var label = Add<Text>(name, parent);
            label.text = text;
            return label;
        }

        public static InputField LegacyInput(string name, Transform parent)
        {
            var input = Add<InputField>(name, parent);
            input.textComponent = LegacyText(name + "Text", input.transform);
            return input;
        }

        public static GameObject Hidden(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// A list page: `rows` places named Row1.. for the elements, hidden places for the other
        /// pages' elements, and the page buttons.
        /// </summary>
        public static RectPaginator Pages(Transform parent, int rows)
        {
            var pages = Obj("List", parent, typeof(RectTransform)).AddComponent<RectPaginator>();
            var rects = Enumerable.Range(1, rows).Select(i => Obj("Row" + i, pages.transform, typeof(RectTransform)).GetComponent<RectTransform>()).ToArray();
            return pages.Set("layouts", new[] { new RectPaginator.PageLayout { rects = rects } })
                .Set("prevElementsStorage", Hidden(Obj("EarlierPages", pages.transform, typeof(RectTransform))).GetComponent<RectTransform>())
                .Set("nextElementsStorage", Hidden(Obj("LaterPages", pages.transform, typeof(RectTransform))).GetComponent<RectTransform>())
                .Set("nextPage", Button("NextPage", pages.transform, null, "Next page"))
                .Set("prevPage", Button("PrevPage", pages.transform, null, "Previous page"));
        }

        /// <summary>
        /// A screen showing a server page (UXML): the browser with its page, its context (prefabs
        /// are the context's hidden children), loading and error texts, and the page commands
        /// (pushscreen:, popscreen2), from a server path.
        /// </summary>
        public static UxmlBrowser PageBrowser(Nav2Screen screen, string startUrl)
        {
            var go = Obj("Browser", screen.transform);
            var browser = go.AddComponent<UxmlBrowser>();
            browser._startUrl = startUrl;
            browser.CallSettings = Assets.Settings;
            browser._target = Obj("Page", go.transform, typeof(RectTransform));
            browser._context = Obj("Prefabs", go.transform).AddComponent<UxmlContext>();
            browser._context.Prefabs = new UxmlPrefab[0];
            browser._context.Sprites = new Sprite[0];
            browser._loadIndicator = Hidden(Text("Loading", go.transform, "Loading...").gameObject);
            browser._statusObject = Obj("Status", go.transform);
            browser._statusText = LegacyText("Error", browser._statusObject.transform);
            browser.Wire();
            go.AddComponent<UxmlScreenCommandsHandler>();
            return browser;
        }

        /// <summary>
        /// Adds a persistent listener with a fixed argument, as a scene wires a method taking one.
        /// </summary>
        public static Button ArgButton<T>(string name, Transform parent, UnityAction<T> onClick, T argument, string label = null)
        {
            return SceneKit.Button(name, parent, () => onClick(argument), label);
        }
    }
}
