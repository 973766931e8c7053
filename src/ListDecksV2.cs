/*
 * Runs the deck-picking screen. SelectDeck ensures the player is logged in, pushes the ListDecks
 * screen, sets _allowEdit on the instance it finds and calls GetDecks. GetDecks fetches the deck
 * list and passes the JSON to InitDecks, which builds one paginated element per parseable deck and
 * wires the new-deck button. Picking a deck either returns it to the caller's callback or opens
 * the deck builder, and resetting a deck saves an empty one, then reopens the screen so the list
 * is fetched again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeckBuilder;
using EpicCardsShared;
using EpicServerCore;
using Infrastructure;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using qualenia.cardsystem;
using com.belvaro;
using qualenia.Functional;

/// <summary>
/// Handles deck picking screen. Displays in in-game screens system
/// </summary>
public class ListDecksV2 : MonoBehaviour
{
    [SerializeField] private RectPaginator paginator;
    [SerializeField] private GameObject listElement;
    [SerializeField] private Button newDeckButton;
    [SerializeField] private Button selectButton;
    [SerializeField] private Button editButton;
    [SerializeField] private WwwCall wwwCall;
    [SerializeField] private WwwCall saveDeckCall;

    [SerializeField] private InfoPopupV2 _infoPopup;
    [SerializeField] private WwwCallPopupV2 _wwwCallPopup;

    [SerializeField] private Nav2Screen _screen;
    [SerializeField] private BackdropFader _fader;

    /// <summary>
    /// The first InitDecks creates this repository, and AddDeckListElement uses it to resolve card
    /// ids, so elements can only be built after InitDecks has run.
    /// </summary>
    private DeckCardsRepository _deckCardsRepository;
    /// <summary>
    /// SelectDeck sets this before GetDecks. InitDecks uses it to show the new-deck button, and
    /// AddDeckListElement ANDs it with each deck's Editable flag.
    /// </summary>
    private bool _allowEdit = true;


    /// <summary>
    /// A non-null callback is passed, so picking a deck here pops the screen and logs its name
    /// instead of opening the editor.
    /// </summary>
    public void DefaultStart()
    {
        GetDecks(d => { QualeniaLogger.Log("Selected " + d.DeckName); });
    }

    public static void SelectDeck(Nav2Screen screen, Action<DeckBuilderData> deckAction = null, bool allowEdit = false)
    {
        Action pushThis = () =>
        {
            screen.NavManager.PushScreen("ListDecks", s =>
            {
                // _allowEdit must be set before GetDecks, because the response handler reads it.
                var instance = FindObjectOfType<ListDecksV2>();
                instance._allowEdit = allowEdit;
                instance.GetDecks(deckAction);
            }, true);
        };

        if (LoginInfo.Instance.IsLoggedIn)
        {
            pushThis();
            return;
        }

        LoginV2.Login(screen, scr => { pushThis(); });
    }

    private void InitDecks(JObject json, Action<DeckBuilderData> deckAction)
    {
        QualeniaLogger.Log($"[InitDecks] json = {json.ToString()}");
        var deckslist = json["decklist"];

        if (_deckCardsRepository == null)
        {
            _deckCardsRepository = new DeckCardsRepository(new UnityXmlLoader(), string.Empty);
        }
        
        var elements = new List<RectTransform>();

        // Entries that fail to parse return null and are left out, so the paginator can hold fewer
        // elements than decklist has.
        if (deckslist.Count() > 0)
        {
            foreach (var deck in (IEnumerable<JToken>) deckslist)
            {
                var el = AddDeckListElement(deck, deckAction);

                if (el != null)
                {
                    elements.Add(el);
                }
            }
        }

        paginator.FillPaginator(elements);

        newDeckButton.gameObject.SetActive(_allowEdit);

        // Earlier handlers are removed so each InitDecks run leaves exactly one handler.
        newDeckButton.onClick.RemoveAllListeners();
        newDeckButton.onClick.AddListener(() =>
        {
            // slotsOccupied may be != slotNext, if few slots are skipped
            var slotNext = deckslist
                .Select(deck => DeckBuilderData.Of(deck))
                .Where(maybe => !maybe.IsNone)
                .Select(maybe => maybe.Value.SlotNumber + 1)
                .DefaultIfEmpty(0)
                .Max();
              
            // Example: decks parsed at slots 0, 1 and 3 give slotNext 4 and slotsOccupied 3, and
            // an empty list gives 0 for both. An unparseable entry counts toward slotsOccupied but
            // adds nothing to slotNext.
            var slotsOccupied = deckslist.Count();
            
            AddNewDeckClick(slotNext, slotsOccupied);
        });
    }

    /// <summary>
    /// Builds a list element with the deck's total card count, its per-alignment counts and a
    /// highlight card, or returns null when the token does not parse.
    /// </summary>
    private RectTransform AddDeckListElement(JToken deck, Action<DeckBuilderData> deckAction)
    {
        var maybeData = DeckBuilderData.Of(deck);

        if (maybeData.IsNone)
        {
            QualeniaLogger.LogError("[AddDeckListElement] error in Json parsing");
            return null;
        }

        var dbData = maybeData.Value;

        var el = Instantiate(listElement);
        el.SetActive(true);
        var dl = el.GetComponent<DeckListElementManager>();
        dl.editable = dbData.Editable && _allowEdit;

        DbCard bestCard = null;
        Dictionary<string, int> alignments = new Dictionary<string, int>();

        Deck deckx = dbData.GetDeck();
        var targetQty = deckx.Items.Sum(e => e.Count);
        
        // An empty deck skips this block, so Init receives 0, a null bestCard and an empty
        // alignments dictionary.
        if (targetQty > 0)
        {
            var cards = deckx.Items.Select(e =>
                new CardCount<DbCard, int>(
                    _deckCardsRepository.GetCardById(e.Name),
                    e.Count
                )
            ).ToList();

            var alignGroups = cards.GroupBy(e => e.card.alignment);

            // Picks the alignment with the largest total count. OrderByDescending is stable, so on
            // a tie the group met first in deck order wins; for example, 3+2 good cards and 4 evil
            // cards pick good.
            var bestAlign = alignGroups
                .OrderByDescending(g => g.Sum(x => x.count))
                .First();

            alignments = alignGroups
                .ToDictionary(gr => gr.Key, gr => gr.Sum(val => val.count));

            // Within that alignment, takes the first card with the highest offense plus defense.
            // The group is never empty, so FirstOrDefault always finds a card.
            bestCard = cards
                .Where(e => e.card.alignment == bestAlign.Key)
                .OrderByDescending(e => e.card.offense + e.card.defense)
                .FirstOrDefault()
                .card;
        }        

        dl.Init(dbData, targetQty, bestCard, alignments);
        
        dl.OnClick = () =>
        {
            PreviewDeck(dbData, deckAction, dl.editable);
        };
        
        // After confirmation, saves this slot as an empty deck named from SlotNumber + 1, so slot
        // 0 becomes "Deck #1". On success the screen is popped and SelectDeck reopens it with the
        // same callback and edit setting, which refetches the list.
        dl.OnReset = () =>
        {
            Action action = () =>
            {
                WWWForm form = new WWWForm();
                form.AddField("deckslotid", dbData.SlotNumber);
                form.AddField("deckname", $"Deck #{dbData.SlotNumber+1}");
                form.AddField("deckcards", Deck.ToJson(new Deck()));

                WwwRun run = new WwwRun(saveDeckCall.Generate(form.data));
                _wwwCallPopup.Show(saveDeckCall, run, jo => { _screen.NavManager.PopScreen(() => SelectDeck(_screen, deckAction, _allowEdit)); });
            };

            string title = "Reset Deck";
            string body = "Are you sure you want to reset deck to empty?";

            _infoPopup.Show(title, body, "Yes, Reset", action, "No, Cancel", _infoPopup.Close);          
        };
        
        return el.GetComponent<RectTransform>();
    }
    
    private void PreviewDeck(DeckBuilderData deck, Action<DeckBuilderData> deckAction, bool editable)
    {
        // When a callback was supplied, picking a deck returns it to the caller instead of opening
        // the editor; without one, only an editable deck opens the editor.
        if (deckAction != null)
        {
            // The returned action pops this screen first and calls deckAction with the deck once
            // the pop completes.
            PopScreenWith(deckAction)(deck);
            return;
        }

        if (editable)
            EditDeckClick(deck);
    }

    private void GetDecks(Action<DeckBuilderData> deckAction)
    {
        var form = new Dictionary<string, string>();

        WwwRun run = new WwwRun(wwwCall.Generate(form));

        // Posts an empty form and sends the JSON response to InitDecks with the same callback. The
        // last callback given to the popup pops this screen.
        _wwwCallPopup.Show(wwwCall, run, j => InitDecks(j, deckAction), "Fetching decks", true, () => { _screen.PopScreen(); });
    }

    private void EditDeckClick(DeckBuilderData dbData)
    {
        _fader.FadeOut(() =>
        {
            DeckBuilderManager.InitDeckBuilder(_screen, dbData, 1);
        });
    }

    private void AddNewDeckClick(int slotNext, int slotsOccupied)
    {
        // Reaching EpicConfig.freeDeckSlots only logs a warning, and the new deck still opens in
        // the editor.
        if (slotsOccupied >= EpicConfig.freeDeckSlots)
        {
            QualeniaLogger.LogWarning("slotsOccupied > freeDeckSlots");
        }

        // The blank Constructed deck takes slotNext, so it goes after the highest used slot rather
        // than into a gap.
        var data = new DeckBuilderData
        {
            SlotNumber = slotNext,
            DeckType = OnlineGameType.Constructed
        };

        EditDeckClick(data);
    }

    private Action<DeckBuilderData> PopScreenWith(Action<DeckBuilderData> onDone)
    {
        return d => _screen.NavManager.PopScreen(() => onDone(d));
    }
}
