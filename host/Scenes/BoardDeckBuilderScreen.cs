using DeckBuilder;
using qualenia.cardsystem;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    /// <summary>
    /// "DeckBuilderTest", the deck builder level: the card pool (narrowed by the search box and the
    /// filter toggles), the deck grouped by kind, a card's view with Add and Remove, and the
    /// menu (save, reset, load), rename, sort and stats popups. Pool and deck entries come from
    /// the pooling system's prefabs "Card" and "DeckGroup".
    /// </summary>
    public static class BoardDeckBuilderScreen
    {
        /// <summary>
        /// The order here is the order of filter.checkboxes. Each toggle's name is its key with a
        /// capital first letter ("good" gives "GoodToggle"), and it reports the lowercase key.
        /// </summary>
        private static readonly string[] Filters =
            { "good", "evil", "wild", "sage", "gold", "free", "champion", "event", "fast", "slow", "owned", "unowned", "coreset", "tyrants", "uprising" };

        public static void Register()
        {
            SceneManager.RegisterScene("DeckBuilderTest", Build);
        }

        public static void Build()
        {
            var kit = new BoardKit();
            var screen = kit.Screen("DeckBuilder", Nav2ScreenType.Level);
            var root = screen.transform;
            var manager = kit.Shared(screen.gameObject.AddComponent<DeckBuilderManager>());
            var ui = kit.Shared(screen.gameObject.AddComponent<DeckBuilderUIController>());
            var storage = kit.Shared(screen.gameObject.AddComponent<DeckStorageManager>());
            // Saves of constructed and sealed decks go through separate calls.
            storage.saveConstructedDeckCall = Assets.Call("decks/save/constructed");
            storage.saveSealedDeckCall = Assets.Call("decks/save/sealed");
            var pooling = kit.Shared(screen.gameObject.AddComponent<PoolingSystem>());
            pooling.poolItems = new[] { CardPrefab(kit), GroupPrefab(kit) };

            // The top bar: the deck's name and size, whether it is valid, the menus.
            ui.deckNameText = Text("DeckName", root);
            Button("Rename", root, ui.DeckNameClick, "Rename");
            ui.cardsInDeckText = Text("CardsInDeck", root);
            Button("Stats", root, ui.DeckCounterClick, "Deck stats");
            ui.deckNotValidIcon = Button("NotValid", root, ui.ShowValidationResultPopup, "Not valid for Constructed (why?)").gameObject;
            // The deck-not-valid glow is a CanvasGroup on the icon button itself.
            ui.deckNotValidGlow = ui.deckNotValidIcon.AddComponent<CanvasGroup>();
            Button("Menu", root, ui.MenuClick, "Menu");
            Button("Sort", root, ui.SortClick, "Sort");
            ui.backButton = Button("Back", root, ui.BackClick, "Back");

            var panels = kit.Shared(screen.gameObject.AddComponent<DeckBuilderPanelsManager>());
            kit.LeaveUnset(panels, "deckBuilderTopPanel");
            ui.panels = panels;

            // The filters: a search box and a toggle per filter (named <filter>Toggle).
            var filter = kit.Shared(Add<DeckBuilderFilterPanelManager>("Filters", root));
            filter.gameObject.AddComponent<RectTransform>();
            filter.titleButton = Button("FiltersTitle", root, filter.FilterButtonClick, "Filters").gameObject;
            filter.titleButton.AddComponent<RectTransform>();
            filter.searchText = Input("Search", filter.transform);
            // The search box calls OnSearchInputChange on every change, and FilterUpdated only
            // when editing ends. The `type` command sets the text and then ends the edit, so one
            // typed search reaches both.
            filter.searchText.onValueChanged.AddPersistentListener(_ => filter.OnSearchInputChange());
            filter.searchText.onEndEdit.AddPersistentListener(_ => filter.FilterUpdated());
            filter.resetTextSearchButton = Button("ClearSearch", filter.transform, filter.ResetSearch, "Clear search").gameObject;
            filter.checkboxes = new Toggle[Filters.Length];
            for (var i = 0; i < Filters.Length; i++)
            {
                // key is declared inside the loop body, so each toggle's listener captures its own
                // filter and not the last one.
                var key = Filters[i];
                var toggle = Add<Toggle>(char.ToUpperInvariant(key[0]) + key.Substring(1) + "Toggle", filter.transform);
                Text(key, toggle.transform, key);
                toggle.onValueChanged.AddPersistentListener(_ => filter.FilterCheckboxUpdate(key));
                filter.checkboxes[i] = toggle;
            }
            Button("ResetFilters", filter.transform, filter.ResetClick, "Reset filters");
            panels.filterPanelManager = filter;

            // The pool and the deck.
            var pool = kit.Shared(Add<CardsListPanelManager>("Pool", root));
            pool.gameObject.AddComponent<TextMeshProUGUI>().text = "Card pool";
            pool.panelType = PanelType.pool;
            // "Card" and "DeckGroup" must match the names of the prefabs built by CardPrefab and
            // GroupPrefab, which are the pooling system's items.
            pool.cardListElementName = "Card";
            // Only the pool's holder lays its cards out in a grid. The deck's holder gets
            // DeckGroup entries, which hold their cards under "Cards".
            pool.listHolder = Obj("PoolCards", pool.transform, typeof(RectTransform), typeof(GridLayoutGroup));
            panels.cardsListPoolPanelManager = pool;
            var deck = kit.Shared(Add<CardsDeckPanelManager>("Deck", root));
            deck.gameObject.AddComponent<TextMeshProUGUI>().text = "Your deck";
            deck.panelType = PanelType.deck;
            deck.cardListElementName = "Card";
            deck.subpanelElementName = "DeckGroup";
            deck.listHolder = Obj("DeckCards", deck.transform, typeof(RectTransform));
            panels.cardsInDeckPanelManager = deck;
            ui.cardsPoolDragPanel = Obj("PoolDragPanel", root);
            ui.cardsDeckDragPanel = Obj("DeckDragPanel", root);

            // A card: its keywords and copies, with Add and Remove.
            var view = kit.Popup<CardViewPanelManager>("CardView", root);
            view.cardCount = Text("Copies", view.transform);
            view.addButton = Button("Add", view.transform, () => view.DoAction("add"), "Add to deck");
            view.removeButton = Button("Remove", view.transform, () => view.DoAction("remove"), "Remove from deck");
            Button("CloseCard", view.transform, view.Close, "Close");
            view.propertiesListHolder = Obj("Keywords", view.transform);
            view.propertyManagerPrefab = PropertyPrefab(kit);
            panels.cardViewPanelManager = view;

            var menu = kit.Popup<DeckBuilderMenuPopup>("DeckMenu", root);
            // Built from parts rather than with Button, so that its label is a separate Text the
            // menu holds in saveText.
            menu.saveDeckButton = Add<Button>("SaveDeck", menu.transform);
            menu.saveDeckButton.onClick.AddPersistentListener(() => menu.DoAction("save_deck"));
            menu.saveText = Add<Text>("SaveDeckLabel", menu.saveDeckButton.transform);
            Button("ResetDeck", menu.transform, () => menu.DoAction("reset_deck"), "Reset deck");
            Button("LoadDeck", menu.transform, () => menu.DoAction("load_deck"), "Load another deck");
            menu.autosaveCheckbox = Add<Toggle>("Autosave", menu.transform);
            Text("AutosaveLabel", menu.autosaveCheckbox.transform, "Save automatically");
            menu.autosaveCheckbox.onValueChanged.AddPersistentListener(menu.OnAutosaveCheckboxChange);
            Button("CloseMenu", menu.transform, menu.HideInstantly, "Close");
            ui.deckBuilderMenuPopup = menu;

            var rename = kit.Popup<DeckNamePopup>("RenamePopup", root);
            rename.nameInput = Input("NewName", rename.transform);
            Button("Ok", rename.transform, () => rename.DoAction("ok"), "Ok");
            Button("CancelRename", rename.transform, rename.HideInstantly, "Cancel");
            ui.deckNamePopup = rename;

            var sort = kit.Popup<DeckBuilderSortPopup>("SortPopup", root);
            // Each button captures its own way; "Alignment" gives "SortByAlignment", labelled "By
            // alignment", and the way is passed to DoAction as written.
            foreach (var way in new[] { "Default", "Alignment", "Speed" })
            {
                Button("SortBy" + way, sort.transform, () => sort.DoAction(way), "By " + way.ToLowerInvariant());
            }
            ui.deckBuilderSortPopup = sort;

            var stats = kit.Popup<DeckStatsPopup>("StatsPopup", root);
            stats.linesHolder = Obj("StatsLines", stats.transform);
            // This single line is the template: it becomes linePrefab, and it sits under
            // linesHolder.
            var line = Add<DeckStatsInfoLine>("StatsLine", stats.linesHolder.transform);
            line.titleText = Text("Kind", line.transform);
            // Each field gets a caption text and a value text named after the caption: coinText is
            // the text "gold", next to "goldCaption". Set is given the field name as a string, so
            // the name must match the field exactly.
            foreach (var (field, caption) in new[] { ("coinText", "gold"), ("freeText", "free"), ("fastText", "fast"), ("slowText", "slow"), ("totalText", "total") })
            {
                Text(caption + "Caption", line.transform, caption);
                line.Set(field, Text(caption, line.transform));
            }
            stats.linePrefab = line.gameObject;
            Button("CloseStats", stats.transform, () => stats.DoAction("close"), "Close");
            ui.deckStatsPopup = stats;

            var property = kit.Popup<CardPropertyInfoPopup>("KeywordInfo", root);
            property.title = Text("Keyword", property.transform);
            property.description = Text("Meaning", property.transform);
            Button("CloseKeyword", property.transform, property.HideInstantly, "Close");
            ui.cardPropertyInfoPopup = property;

            var (info, wait) = MenuKit.Popups(root);
            ui.infoPopup = info;
            ui.wwwCallPopup = wait;

            // Runs only after every object, prefab and field above has been built, and before the
            // popups are closed below.
            kit.FillAll(2);
            kit.CompleteAll(pooling.poolItems[0], pooling.poolItems[1], view.propertyManagerPrefab);
            // The level opens with these hidden: the card view, every popup, both drag panels and
            // the clear-search button.
            foreach (var closed in new GameObject[] { view.gameObject, menu.gameObject, rename.gameObject, sort.gameObject, stats.gameObject,
                property.gameObject, ui.cardsPoolDragPanel, ui.cardsDeckDragPanel, filter.resetTextSearchButton })
            {
                closed.SetActive(false);
            }
        }

        /// <summary>
        /// An entry of the pool or the deck: the card's name, attack and defense; clicking it
        /// opens the card.
        /// </summary>
        private static GameObject CardPrefab(BoardKit kit)
        {
            // The prefab's name "Card" is the name the pool and deck panels ask the pooling system
            // for.
            var prefab = Resources.NewPrefab("Card");
            prefab.AddComponent<RectTransform>();
            var card = prefab.AddComponent<CardListElementManager>();
            card.canvasGroup = prefab.AddComponent<CanvasGroup>();
            prefab.AddComponent<Button>().onClick.AddPersistentListener(card.OnClick);
            card.cardName = Text("Name", prefab.transform);
            card.cardOffenseValue = BoardKit.Value("Attack", prefab.transform, "atk");
            card.cardDefenseValue = BoardKit.Value("Defense", prefab.transform, "def");
            card.Set("aligmentHeader", Add<Image>("Alignment", prefab.transform));
            card.Set("alignmentImage", Add<Image>("AlignmentIcon", prefab.transform));
            card.Set("costImage", Add<Image>("Cost", prefab.transform));
            // An empty array, not null, for targets.
            card.Set("targets", new MaskableGraphic[0]);
            kit.Fill(card, 1, "frontCard", "backCard", "frontCardImage", "backCardImage", "frontCardName", "backCardName",
                "frontAlignmentHeader", "backAlignmentHeader", "frontAlignmentIcon", "backAlignmentIcon", "frontCostImage", "backCostImage");
            return prefab;
        }

        /// <summary>
        /// A group of the deck list (its title says how many cards of the kind).
        /// </summary>
        private static GameObject GroupPrefab(BoardKit kit)
        {
            var prefab = Resources.NewPrefab("DeckGroup");
            prefab.AddComponent<RectTransform>();
            var group = prefab.AddComponent<DeckBuilderSubpanelManager>();
            group.titleText = Text("Group", prefab.transform);
            group.contentHolder = Obj("Cards", prefab.transform);
            return prefab;
        }

        /// <summary>
        /// The keyword entry of the card view's list: its Info button calls OnClick, with the
        /// keyword's name as the button's text.
        /// </summary>
        private static GameObject PropertyPrefab(BoardKit kit)
        {
            var prefab = Resources.NewPrefab("Keyword");
            var property = prefab.AddComponent<CardPropertyElementManager>();
            property.button = Add<Button>("Info", prefab.transform);
            property.text = Text("Name", property.button.transform);
            property.button.onClick.AddPersistentListener(property.OnClick);
            kit.Fill(property, 1);
            return prefab;
        }
    }
}
