/*
 * Reads game resources as text from a Resources folder under a base path, which defaults to the
 * current directory. The constructor loads the card list from CardsDb and reads each card's XML
 * into a dictionary keyed by string id. It then adds four token cards and the refs XML, so
 * LoadCard and LoadRefs serve from memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using com.belvaro;
using EpicCardsShared;
using Newtonsoft.Json;

namespace EpicServerCore
{
    public class DefaultXmlLoader : IXmlLoader
    {
        private readonly Dictionary<string, string> _cardsDictionary;
        private readonly string _refs;
        private readonly string _mBasePath;
        public DefaultXmlLoader(string basePath = null)
        {
            _mBasePath = basePath ?? Directory.GetCurrentDirectory();
            var cardsDB = LoadTxt("CardsDb");
            var dictionaryCards = JsonConvert.DeserializeObject<List<DbCard>>(cardsDB, new DeckBuilderCardConverter(typeof(DbCard)));
            _cardsDictionary = new Dictionary<string, string>();
            foreach (DbCard card in dictionaryCards)
            {
                string xml;
                // A card whose XML cannot be read is logged and left out, so it has no entry of
                // its own for LoadCard.
                try
                {
                    xml = LoadXml("CardsXml/" + card.stringId);
                }
                catch (Exception)
                {
                    QualeniaLogger.LogWarning("Card {0} xml not found!", card.stringId);
                    continue;
                }

                _cardsDictionary[card.stringId] = xml;
            }

            // These four reads sit outside any try, so a missing token file makes the constructor
            // throw.
            _cardsDictionary["human_token"] = LoadXml("CardsXml/human_token");
            _cardsDictionary["zombie_token"] = LoadXml("CardsXml/zombie_token");
            _cardsDictionary["demon_token"] = LoadXml("CardsXml/demon_token");
            _cardsDictionary["wolf_token"] = LoadXml("CardsXml/wolf_token");

            _refs = LoadXml("refs");
        }

        /// <summary>
        /// Normalises whitespace, apostrophes, hyphens and dots to underscores, then returns the
        /// key equal to that name, else the first key that starts with it, ignoring case. With prefixes, "wolf" can match
        /// "wolf_token" or a longer card id, depending on dictionary order.
        /// </summary>
        public string LoadCard(string card)
        {
            // For example, "Wolf Token" becomes "Wolf_Token", which equals the "wolf_token" key
            // ignoring case and is found in the first pass.
            string cardName = Regex.Replace(card, @"\s+", "_").Replace("'", "_").Replace("-", "_")
                .Replace(".", "_");
            
            foreach (string key in _cardsDictionary.Keys)
            {
                if (key.ToLowerInvariant() == cardName.ToLowerInvariant())
                {
                    return _cardsDictionary[key];
                }
            }

            foreach (string key in _cardsDictionary.Keys)
            {
                if (key.ToLowerInvariant().StartsWith(cardName.ToLowerInvariant()))
                {
                    return _cardsDictionary[key];
                }
            }

            throw new Exception($"Card name {card} not found");
        }

        public string LoadRefs()
        {
            return _refs;
        }

        public string LoadXml(string filePath)
        {
            // The folder and the .xml extension are added here, so callers pass names like
            // "CardsXml/" plus an id, without an extension.
            filePath = _mBasePath + "/Resources/" + filePath + ".xml";
            using (var textReader = File.OpenText(filePath))
            {
                return textReader.ReadToEnd();
            }
        }
        
        public string LoadTxt(string filePath)
        {
            filePath = _mBasePath + "/Resources/" + filePath + ".txt";
            // Same layout as LoadXml but with .txt; File.OpenText throws if the file is missing.
            using (var textReader = File.OpenText(filePath))
            {
                return textReader.ReadToEnd();
            }
        }
    }
}
