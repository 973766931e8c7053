/*
 * Starts games against the AI in four modes: beginner starter decks, draft, random card pools and
 * constructed decks the player picks. Every entry point first goes through ResumeGameIfNeeded,
 * which offers to continue the game saved under "lastvsaigame" before starting a new one. A new
 * game turns lists of card ids into serialized decks, saves the seed and both decks, and hands a
 * StartAiApi to the battleboard. Each move is appended to that save and the save is deleted when
 * the game ends, so an unfinished game leaves its save behind for the next visit.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DeckBuilder;
using DG.Tweening;
using EpicCardsShared;
using epic.darkdraft;
using EpicServerCore;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;
using qualenia.cardsystem;
using Object = UnityEngine.Object;

public class VsAiScreenController : MonoBehaviour
{
    [SerializeField] private BackdropFader _fader;


    [Header("Constructed")]
    [SerializeField] private CanvasGroup constructedPlay;

    [SerializeField] private Button myDeckSelect;
    [SerializeField] private RawImage myDeckImage;
    [SerializeField] private Text myDeckText;

    [SerializeField] private Button aiDeckSelect;
    [SerializeField] private RawImage aiDeckImage;
    [SerializeField] private Text aiDeckText;

    [Header("Deck preview")]
    [SerializeField] private Texture goodPreview;
    [SerializeField] private Texture evilPreview;
    [SerializeField] private Texture sagePreview;
    [SerializeField] private Texture wildPreview;

    /// <summary>
    /// Decks chosen for constructed play; SelectDeckClick unlocks the play group only when both are
    /// set.
    /// </summary>
    private DeckBuilderData myDeck;
    private DeckBuilderData aiDeck;
    
    /// <summary>
    /// Built on the first valid deck selection and reused for later ones.
    /// </summary>
    private DeckCardsRepository _deckCardsRepository;

    [Space]
    [SerializeField] private Nav2Screen screen;
    [SerializeField] private InfoPopupV2 infoPopup;

    /// <summary>
    /// Opens the deck list; the picked deck is validated and, if valid, fills the player or AI slot
    /// chosen by isAi with its name and an alignment preview picture.
    /// </summary>
    public void SelectDeckClick(bool isAi)
    {
        ResumeGameIfNeeded(() =>
        {
            ListDecksV2.SelectDeck(screen, db =>
            {
                com.belvaro.QualeniaLogger.Log("SELECTED DECK " + db.DeckName);
                // DeckValidateAction returns either this callback or an error-popup action, and
                // the result is invoked at once with the picked deck.
                DeckValidateAction(db, dV =>
                {
                    if (_deckCardsRepository == null)
                    {
                        _deckCardsRepository = new DeckCardsRepository(new UnityXmlLoader(), string.Empty);
                    }

                    var deckList = dV.GetDeck().Items.Select(e => new { card = _deckCardsRepository.GetCardById(e.Name), count = e.Count }).ToList();

                    // The alignment with the most card copies wins; on a tie, the group whose
                    // first card comes earliest in the deck wins, since GroupBy keeps first-seen
                    // order and OrderByDescending is stable.
                    var bestAlign = deckList.GroupBy(e => e.card.alignment)
                        .OrderByDescending(g => g.Sum(x => x.count)).First();

                    // The strongest card by offense plus defense within that alignment is picked;
                    // only its alignment is read below.
                    var bestCard = deckList.Where(e => e.card.alignment == bestAlign.Key)
                        .OrderByDescending(e => e.card.offense + e.card.defense).FirstOrDefault().card;

                    RawImage image;
                    if (isAi)
                    {
                        image = aiDeckImage;
                        aiDeckImage.color = Color.white;
                        aiDeckText.text = "Pick AI's deck\n" + db.DeckName;
                        aiDeck = dV;
                    }
                    else
                    {
                        image = myDeckImage;
                        myDeckImage.color = Color.white;
                        myDeckText.text = "Pick your deck\n" + db.DeckName;
                        myDeck = dV;
                    }

                    // Each known alignment sets its own preview texture and vertical pivot; any
                    // other value leaves the image's current texture and pivot.
                    switch (bestCard.alignment)
                    {
                        case "good":
                            image.rectTransform.pivot = new Vector2(0.5f, 0.8f);
                            image.texture = goodPreview;
                            break;
                        case "evil":
                            image.rectTransform.pivot = new Vector2(0.5f, 0.9f);
                            image.texture = evilPreview;
                            break;
                        case "sage":
                            image.rectTransform.pivot = new Vector2(0.5f, 0.95f);
                            image.texture = sagePreview;
                            break;
                        case "wild":
                            image.rectTransform.pivot = new Vector2(0.5f, 0.6f);
                            image.texture = wildPreview;
                            break;
                    }

                    // Fades in and unlocks constructed play once both slots hold a validated deck.
                    if (myDeck != null && aiDeck != null)
                    {
                        constructedPlay.DOFade(1f, 1f);
                        constructedPlay.interactable = true;
                    }
                })(db);
            }, true);
        });
    }

    /// <summary>
    /// Checks the deck's card list against the CardsDB resource text. When valid, returns onSuccess
    /// untouched; otherwise returns an action that ignores its argument and shows only the last
    /// validation error, so onSuccess never runs for an invalid deck.
    /// </summary>
    private Action<DeckBuilderData> DeckValidateAction(DeckBuilderData data, Action<DeckBuilderData> onSuccess)
    {
        var text = Resources.Load<TextAsset>("CardsDB").text;
        var checkResult = DeckValidator.Validate(data.DeckCards, text);
        if (checkResult.Ok)
        {
            return onSuccess;
        }

        return d =>
        {
            infoPopup.Show(string.Empty, "Selected deck is not valid.\n" + checkResult.Errors.Last(), "Ok",
                infoPopup.Close);
        };
    }

    /// <summary>
    /// Flattens the deck string into one entry per copy, e.g. an item with Count 3 adds its name
    /// three times; a zero count adds nothing.
    /// </summary>
    private string[] DeckDataToArray(DeckBuilderData deckData)
    {
        var deckCards = deckData.DeckCards;
        var resList = new List<string>();
        var deck = DeckValidator.DeckFromString(deckCards);
        deck.Items.ForEach(item =>
        {
            for (var i = 0; i < item.Count; i++)
            {
                resList.Add(item.Name);
            }
        });

        return resList.ToArray();
    }


    /// <summary>
    /// Builds and launches a new AI game from flat card id arrays. Each id is looked up in the
    /// CardsDB JSON by stringId; an id not in the map makes the dictionary indexer throw
    /// KeyNotFoundException, and a repeated stringId makes ToDictionary throw.
    /// </summary>
    private static void StartAi(Nav2Screen screen, string[] p1Deck, string[] p2Deck, BackdropFader fader = null,
        int screensToPop = 0)
    {
        var text = Resources.Load<TextAsset>("CardsDB");
        var allCards = JsonConvert.DeserializeObject<DbCard[]>(text.ToString());
        var cardMap = allCards.ToDictionary(dbc => dbc.stringId);
        var p1FinalDeck = p1Deck.Select(c => cardMap[c]).ToList();
        var p2FinalDeck = p2Deck.Select(c => cardMap[c]).ToList();
        var p1DeckString = Deck.ToJson(Deck.FromSet(p1FinalDeck));
        var p2DeckString = Deck.ToJson(Deck.FromSet(p2FinalDeck));

        // The player gets the logged-in profile's avatar and playmat, or fixed defaults when
        // logged out; LoadPreviousGame builds both players with the same values.
        var player = new AiGamePlayer("Player",
            LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserAvatar : "MurderousNecromancer",
            LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserPlaymat : "good1",
            30, new DeckOptions(p1DeckString), false);
        var ai = new AiGamePlayer("Ai", "Succubus", "good1", 30,
            new DeckOptions(p2DeckString), true);

        Action<GameMove> onMove = move => { SaveGameRepository.SaveMove("lastvsaigame", move); };
        Action<int, EndGameReason> onEnd = (winnerId, endReason) =>
        {
            SaveGameRepository.DeleteGame("lastvsaigame");
        };

        // The tick count is truncated to int, so the seed may be negative.
        var seed = (int)DateTime.Now.Ticks;
        // The old save is removed before the new seed and decks are stored, so the slot describes
        // only the game being started.
        SaveGameRepository.DeleteGame("lastvsaigame");
        SaveGameRepository.SaveGame("lastvsaigame",
            new AiSaveGame { Seed = seed, P1Deck = p1DeckString, P2Deck = p2DeckString });
        var start = new StartAiApi(seed, player, ai, onMove, onEnd);
        start.Debug = false;
        // With a fader the board opens after the fade-out; draft mode passes none because it faded
        // before opening the draft view.
        if (fader != null)
        {
            fader.FadeOut(delegate { BattleboardUIController.StartBoard(screen, start, true, screensToPop); });
        }
        else
        {
            BattleboardUIController.StartBoard(screen, start, true, screensToPop);
        }
    }

    /// <summary>
    /// A load error is logged and treated as no save. With a save, the popup offers to resume it,
    /// or to delete it and run startNew; with none, startNew runs at once.
    /// </summary>
    private void ResumeGameIfNeeded(Action startNew)
    {
        AiSaveGame lastAi = null;
        try
        {
            lastAi = SaveGameRepository.LoadGame("lastvsaigame");
        }
        catch (Exception e)
        {
            Debug.LogWarning(e.Message);
            Debug.LogWarning(e.StackTrace);
        }

        if (lastAi != null)
        {
            infoPopup.Show(
                string.Empty, "You have previous game in progress.\nDo you wish to resume it?", "Yes, resume",
                () => { LoadPreviousGame(lastAi); }, "No, start new", () =>
                {
                    SaveGameRepository.DeleteGame("lastvsaigame");
                    startNew();
                });
        }
        else
        {
            startNew();
        }
    }

    /// <summary>
    /// Rebuilds both players as StartAi does but from the saved deck strings, and gives StartAiApi
    /// the whole save in place of a seed. It always fades with _fader and pops no screens.
    /// </summary>
    private void LoadPreviousGame(AiSaveGame game)
    {
        var settingsOverriddes = new Hashtable();
        var player = new AiGamePlayer("Player",
            LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserAvatar : "MurderousNecromancer",
            LoginInfo.Instance.IsLoggedIn ? LoginInfo.Instance.Profile.UserPlaymat : "good1",
            30, new DeckOptions(game.P1Deck), false);
        var ai = new AiGamePlayer("Ai", "Succubus", "good1", 30,
            new DeckOptions(game.P2Deck), true);

        Action<GameMove> onMove = move => { SaveGameRepository.SaveMove("lastvsaigame", move); };
        Action<int, EndGameReason> onEnd = (winndeIdx, reason) =>
        {
            SaveGameRepository.DeleteGame("lastvsaigame");
        };

        var start = new StartAiApi(game, player, ai, onMove, onEnd);

        _fader.FadeOut(delegate { BattleboardUIController.StartBoard(screen, start, true, 0); });
    }

    // BEGINNER
    public void BeginnerPlayClick(string deckName)
    {
        // The player's deck is Decks/beginner_ followed by deckName; the AI's is one of the four
        // starter decks at random, since integer Random.Range excludes its upper bound, giving
        // index 0 to 3, and it can match the player's.
        var deckPlayerText = Resources.Load<TextAsset>($"Decks/beginner_{deckName}");
        var aiDecks = new[] { "good", "evil", "sage", "wild" };
        var randomIndex = UnityEngine.Random.Range(0, aiDecks.Length);
        var deckAiText = Resources.Load<TextAsset>($"Decks/beginner_{aiDecks[randomIndex]}");

        var deckPlayer = DeckValidator.DeckFromString(deckPlayerText.ToString());
        var deckAi = DeckValidator.DeckFromString(deckAiText.ToString());

        // Both decks are parsed before the resume prompt, so a missing resource fails even when
        // the player then resumes.
        ResumeGameIfNeeded(() =>
        {
            // Each starter entry yields one name per copy, matching its count.
            StartAi(screen, deckPlayer.Items.SelectMany(c => Enumerable.Repeat(c.Name, c.Count)).ToArray(),
                deckAi.Items.SelectMany(c => Enumerable.Repeat(c.Name, c.Count)).ToArray(),
                _fader);
        });
    }

    // DRAFT
    public void DraftPlayClick()
    {
        ResumeGameIfNeeded(() =>
        {
            _fader.FadeOut(delegate
            {
                // The draft view produces both decks, and its callback starts the game popping one
                // screen.
                DraftViewController.StartAi(screen, delegate(string[] d1, string[] d2)
                {
                    StartAi(screen, d1, d2, null, 1);
                });
            });
        });
    }

    // RANDOM

    public void RandomPlayClick(int randomMode)
    {
        ResumeGameIfNeeded(() =>
        {
            var repo = new DeckCardsRepository(new UnityXmlLoader(), string.Empty);
            // Draws twice randomMode cards, then after shuffling gives the first randomMode to the
            // player and the next randomMode to the AI, e.g. randomMode 40 yields 80 cards, 40 per
            // side.
            var deckCards = repo.GetRandomCards(randomMode * 2);

            var shuffledCards = CommonUtils.ShuffleList(deckCards) as List<string>;
            StartAi(screen, shuffledCards.Take(randomMode).ToArray(), shuffledCards.Skip(randomMode).Take(randomMode).ToArray(), _fader);
        });
    }

    // CONSTRUCTED
    public void ConstructedPlayClick()
    {
        ResumeGameIfNeeded(() =>
        {
            screen.NavManager.ClearTransitionLock();
            // Both decks must already be set, as DeckDataToArray reads DeckCards from each.
            StartAi(screen, DeckDataToArray(myDeck), DeckDataToArray(aiDeck), _fader);
        });
    }
}
