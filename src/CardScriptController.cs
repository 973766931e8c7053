/*
 * Builds the in-memory description of a scripted card match from an XML file. InitScript reads the
 * root element's name, description, background, rules and optional script text. It then turns each
 * Player and AI child into role objects with decks, start hands and turn phases. InitScript also
 * fills the static random source, loader and card repository that other card script code reads, so
 * it has to run before any action parsing that uses CardScriptController.cardRepository. An
 * instance wraps one CardScriptData, exposes its parts as properties, reports whether all AI
 * turn-phase tests passed, and can clone itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using EpicServerCore;
using Qualenia.Xml;

using UT = UnityEngine;
using Object = System.Object;

using Debug = UnityEngine.Debug;

public class CardScriptController
{
    /// <summary>
    /// Holds the loaded script. It stays null after the parameterless constructor, so the
    /// properties below throw NullReferenceException until data is supplied.
    /// </summary>
    EpicServerCore.CardScriptData _cardScriptData = null;
    /// <summary>
    /// These three fields are static, so every controller shares the last random source, repository
    /// and loader passed to InitScript or to the loading constructor.
    /// </summary>
    static com.belvaro.QualeniaRandom _random;
    /// <summary>
    /// Read by CardScriptAction.Init when it parses target selectors and conditions. Each
    /// InitScript call replaces it with a new repository.
    /// </summary>
    public static EpicServerCore.CardRepository cardRepository;
    private static IXmlLoader Loader;

    public CardScriptController()
    {
        
    }

    public CardScriptController(EpicServerCore.CardScriptData cardScriptData)
    {
        _cardScriptData = cardScriptData;
    }

    public CardScriptController(string scriptName, string folder, com.belvaro.QualeniaRandom random, EpicServerCore.IXmlLoader loader)
    {
        _random = random;
        Loader = loader;

        _cardScriptData = new EpicServerCore.CardScriptData();
        _cardScriptData = InitScript(scriptName, folder, random, loader);
    }

    //-----------Public Properties-----------

    public EpicServerCore.CardScriptAI AI { get { return _cardScriptData.AI[0]; } }

    public List<EpicServerCore.CardScriptAI> AIs { get { return _cardScriptData.AI; } }

    public EpicServerCore.CardScriptPlayer Player { get { return _cardScriptData.Player; } }

    public EpicServerCore.CardScriptData CardScriptData { get { return _cardScriptData; } }

    /// <summary>
    /// Nothing in this class fills it, and Clone does not carry it over, so callers must set it
    /// themselves.
    /// </summary>
    public Dictionary<string, List<string>> CardCategories { get; set; }

    /// <summary>
    /// Loads folder/scriptName through the loader, parses it as XML and maps it onto a new
    /// CardScriptData. Role elements are read in document order, so the first AI element becomes
    /// AI[0].
    /// </summary>
    public static EpicServerCore.CardScriptData InitScript(string scriptName, string folder, com.belvaro.QualeniaRandom random, IXmlLoader loader)
    {
        _random = random;
        cardRepository = new CardRepository(loader);
        Loader = loader; 

        EpicServerCore.CardScriptData cardScriptData = new EpicServerCore.CardScriptData();

        try
        {
            // Example: folder "Data" and scriptName "intro" give the path "Data/intro".
            string path = string.Format("{0}/{1}", folder, scriptName);
            com.belvaro.QualeniaLogger.Log("[InitScript] path = " + path);
            string xml = Loader.LoadXml(path);
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(xml);

            // An empty document has no root element; throwing here gives a clear message that the
            // catch below then wraps.
            if (xdoc.DocumentElement == null)
                throw new System.Exception("[CardScriptController] [InitScript] Error loading [" + scriptName + "] xml. xdoc.DocumentElement is NULL");

            XmlElement root = xdoc.DocumentElement;

            // The id is the file name as passed in, not a value read from the XML.
            cardScriptData.Id = scriptName;

            if (root.HasElement("Script"))
            {
                // Unlike the XML path, no separator is inserted after folder. With folder "Data/"
                // and Script text "intro", the text is loaded from "Data/Scripts/intro_script".
                string scriptPath = String.Format("{0}Scripts/{1}_script", folder, root.GetRequiredElement("Script").InnerText.Trim());
                cardScriptData.Script = Loader.LoadTxt(scriptPath);
            }
            
            if (root.HasElement("Name"))
                cardScriptData.Name = root.GetRequiredElement("Name").InnerText.Trim();
            if (root.HasElement("Description"))
                cardScriptData.Description = root.GetRequiredElement("Description").InnerText.Trim();
            if (root.HasElement("Background"))
                cardScriptData.Background = root.GetRequiredElement("Background").InnerText.Trim();
            // Each child of Rules adds its trimmed text in order; the child element names are not
            // checked.
            if (root.HasElement("Rules"))
            {
                foreach (XmlElement rule in root.GetRequiredElement("Rules").GetElements())
                {
                    cardScriptData.Rules.Add(rule.InnerText.Trim());
                }
            }

            // aiIndex equals the number of AI roles added so far, so AI[aiIndex] is always the
            // entry added in the current loop pass.
            int aiIndex = 0;
            cardScriptData.AI = new List<EpicServerCore.CardScriptAI>();
            // Only direct children named Player or AI are treated as roles; Name, Rules and other
            // children are skipped here. A second Player element replaces the first.
            foreach (XmlElement role in root.GetElements())
            {
                if (role.Name == "Player")
                {
                    cardScriptData.Player = new EpicServerCore.CardScriptPlayer();
                    cardScriptData.Player.SetAttributesFromXml(role);

                    // Each role needs a Deck element. The deck is built with the shared random
                    // source set at the top of this method.
                    EpicServerCore.CardScriptDeck cardScriptDeck = new EpicServerCore.CardScriptDeck(role.GetRequiredElement("Deck"), _random);
                    cardScriptData.Player.DeckCards = cardScriptDeck.DeckCards;
                }
                else if (role.Name == "AI")
                {
                    EpicServerCore.CardScriptAI cardScriptAI = new EpicServerCore.CardScriptAI();
                    cardScriptAI.SetAttributesFromXml(role);
                    cardScriptData.AI.Add(cardScriptAI);

                    EpicServerCore.CardScriptDeck cardScriptDeck = new EpicServerCore.CardScriptDeck(role.GetRequiredElement("Deck"), _random);
                    cardScriptData.AI[aiIndex].DeckCards = cardScriptDeck.DeckCards;
                    cardScriptData.AI[aiIndex].StackDeck = cardScriptDeck.StackDeck;

                    // Attributes from an optional StackDeck element are applied onto the StackDeck
                    // that the deck has just produced.
                    if (role.HasElement("StackDeck"))
                    {
                        XmlElement sdElement = role.GetRequiredElement("StackDeck");
                        cardScriptData.AI[aiIndex].StackDeck.SetAttributesFromXml(sdElement);
                    }

                    if (role.HasElement("StartHand"))
                    {
                        foreach (XmlElement startHandCard in role.GetRequiredElement("StartHand").GetElements())
                        {
                            EpicServerCore.CardScriptCard handCard = new EpicServerCore.CardScriptCard();
                            handCard.SetAttributesFromXml(startHandCard);
                            cardScriptData.AI[aiIndex].StartHand.Add(handCard);
                        }
                    }

                    // TurnPhases is fetched without a presence check, unlike StartHand and
                    // StackDeck. Each child becomes one turn phase, kept in document order.
                    foreach (XmlElement turnPhase in role.GetRequiredElement("TurnPhases").GetElements())
                    {
                        EpicServerCore.CardScriptTurnPhase cardScriptTurnPhase = new EpicServerCore.CardScriptTurnPhase(turnPhase);
                        cardScriptData.AI[aiIndex].TurnPhases.Add(cardScriptTurnPhase);
                    }

                    // Runs last for this AI, once its deck, start hand and turn phases are all in
                    // place.
                    cardScriptData.AI[aiIndex].BuildDeckOptions();

                    aiIndex = aiIndex + 1;
                }
            }
        }
        catch (System.Exception ex)
        {
            // Every failure inside the try is wrapped so callers see the script name, including
            // the missing-root exception above. The original exception is kept as InnerException.
            throw new System.Exception("[CardScriptController] [InitScript] Error loading [" + scriptName + "] xml", ex);
        }

        return cardScriptData;
    }

    /// <summary>
    /// Returns false as soon as any test in any turn phase of any AI is not completed or has an
    /// assert that did not pass. Returns true when every test passes, and also when there are no
    /// tests at all.
    /// </summary>
    public bool IsTestsPassed()
    {
        foreach (var ai in AIs)
        {
            foreach (var cardScriptTurnPhase in ai.TurnPhases)
            {
                if (cardScriptTurnPhase.Tests.Count > 0)
                {
                    foreach (var testData in cardScriptTurnPhase.Tests)
                    {
                        bool isTestsPass = true;
                        // An incomplete test fails whatever its asserts say.
                        if (testData.Completed)
                        {
                            foreach (var assert in testData.Asserts)
                            {
                                if (!assert.Passed)
                                    isTestsPass = false;
                            }
                        }
                        else
                        {
                            isTestsPass = false;
                        }

                        if (!isTestsPass)
                        {
                            return false;
                        }
                    }
                }
            }
        }


        return true;
    }

    #region Public Methods

    /// <summary>
    /// The new controller wraps a clone of the data. CardCategories is not copied, and the static
    /// shared fields stay as they are.
    /// </summary>
    public CardScriptController Clone()
    {
        return new CardScriptController(this._cardScriptData.Clone());
    }

    #endregion
}
