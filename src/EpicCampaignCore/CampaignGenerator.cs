/*
 * Builds a Campaign from XML text. Generate parses MapXml and turns each fill element into a
 * POIFiller and each road element into a Road. It then creates one point of interest for each id
 * from 1 to the notes total, visiting the ids in shuffled order. Each POI takes its content from
 * the first filler still allowed for it, and _fills carries the raised use counts from one POI to
 * the next. The start POI becomes the map's current point. The campaign begins with 100 coins, 20
 * health and empty inventory, deck and quest log.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
using Qualenia.Xml;
using Qualenia.Core;
using System.Xml;
using System.Dynamic;
using com.belvaro;

namespace EpicCampaignCore {
	public class CampaignGenerator {

		/// <summary>
		/// Fillers in document order. This list is rebuilt on every Generate call and replaced
		/// after each GetContentForPoi, so the next POI sees the raised UsedTimes counts.
		/// </summary>
		private ImmutableList<POIFiller> _fills;

		public CampaignGenerator(string mapXmlFile) {
			MapXml = mapXmlFile;
			Document = new XmlDocument();
		}

        public string MapXml { get; private set; }
		public XmlDocument Document { get; private set; }

        public Campaign Generate() {

	        QualeniaLogger.Log("[CampaignGenerator] [Generate]");

            // [1.] Load the xml
            Document.LoadXml(MapXml);

            // [2.1] get the structures. Randomize what comes first / fills.
            XmlNode root = Document.FirstChild;
            XmlNode notes = root.FirstChild;
            // The root's first child must carry an integer total attribute; this line throws if
            // the attribute is missing or not an integer.
            int poisTotal = int.Parse(notes.Attributes["total"].Value);
            _fills = ImmutableList<POIFiller>.Empty;

            foreach (XmlElement fill in Document.GetElementsByTagName("fill")) {
                _fills = _fills.Add(ParseFiller(fill));
            }

            // [3.] Create the points of interest.
            ImmutableList<PointOfInterest> pois = ImmutableList<PointOfInterest>.Empty;
            // Shuffling changes which POIs the generic fillers reach. With fillers A (Qty 2, PoiId
            // 0) then B (Qty 0, PoiId 0), the first two ids in shuffled order get A's content and
            // every later id gets B's.
            List<int> poisIds = Enumerable.Range(1, poisTotal).ToList();
            poisIds = CommonUtils.ShuffleList(poisIds) as List<int>;
            foreach (int i in poisIds) {
                pois = pois.Add(InitPoi(i));
            }

            // [4.] Create roads.
            ImmutableList<Road> streets = ImmutableList<Road>.Empty;
            foreach (XmlElement node in Document.GetElementsByTagName("road")) {
                streets = streets.Add(ParseRoads(node));
            }

            CampaignMap map = new CampaignMap(pois, streets);

            // set current point
            foreach (PointOfInterest poi in pois) {
                // Only the first POI in shuffled order that InitPoi flagged as the start becomes
                // current; if none is flagged, SetCurrentPOI is not called.
                if (poi.IsCurrentPOI) {
                    map = map.SetCurrentPOI(poi);
                    break;
                }
            }

            ImmutableList<DeckCard> inventory = ImmutableList<DeckCard>.Empty;
            ImmutableList<DeckCard> deck = ImmutableList<DeckCard>.Empty;
            ImmutableList<string> questLog = ImmutableList<string>.Empty;
            int startingCoins = 100;
            int startingHealth = 20;

            Campaign result = new Campaign(map, inventory, deck, startingCoins, startingHealth, questLog);

            return result;
        }

        // Now we need to fill the content.
        private POIFiller ParseFiller(XmlElement e) {

            POIFiller result = new POIFiller();
            result.SetAttributesFromXml(e);

            ImmutableList<POIContent> contents = ImmutableList<POIContent>.Empty;

            // go through all contents to add.
            foreach (XmlNode n in e.ChildNodes) {
                // Every child must be an element; the cast throws on any other node type, such as
                // a comment.
                contents = contents.Add(ParseContentForPOI((XmlElement)n));
            }

            // if there are no children here - use type attribute.
            if (contents.Count == 0 && !string.IsNullOrEmpty(result.Type)) {
                // A fill with no child elements falls back to the content named by its type
                // attribute.
                contents = contents.Add(ContentByType(result.Type));
            }

            result = result.SetContentList(contents);

            return result;
        }

        // Points of interest content  - enemies, alliances etc.
        private POIContent ParseContentForPOI(XmlElement e) {
            POIContent result = new POIContent();
            result.SetAttributesFromXml(e);

            return result.SetRandomFlee();
        }

        private POIContent ContentByType(string type) {
            POIContent result = new POIContent();

            // Type names match case-insensitively; an unrecognised type yields a plain new
            // POIContent.
            if (type.ToLower() == "empty") {
                return result.SetEmpty();
            }

            if (type.ToLower() == "start") {
                return result.SetStart();
            }

            if (type.ToLower() == "boss") {
                return result.SetBoss();
            }

            return result;
        }

        private Road ParseRoads(XmlElement e) {
            return new Road().SetAttributes(e);
        }

        private PointOfInterest InitPoi(int id) {
            PointOfInterest poi = new PointOfInterest();
            poi = poi.SetId(id);
            // now the stuff!
            poi = poi.SetPoiContent(GetContentForPoi(id));
            // A POI whose content is a start marks itself as current, and Generate reads that mark
            // to set the map's current point.
            if (poi.Content.IsStart) {
                poi = poi.SetAsCurrentPOI(true);
            }
            return poi;
        }

        private POIContent GetContentForPoi(int id) {

            POIContent result = new POIContent();
            bool poiContentWasFilled = false;

            ImmutableList<POIFiller> updatedFills = ImmutableList<POIFiller>.Empty;
            POIFiller filler = new POIFiller();
            foreach (POIFiller f in _fills) {
                filler = f;

                // Once one filler has supplied content, the rest are skipped but still copied into
                // updatedFills so that none is dropped.
                bool needToUse = !poiContentWasFilled;

                // check if we ever use this filler
                if (filler.Qty > 0 && filler.Qty <= filler.UsedTimes) {
                    // Qty 0 means no limit; a positive Qty retires the filler once UsedTimes
                    // reaches it.
                    needToUse = false;
                }


                if (needToUse) {

                    // First check if we got preset poiId, that differs from 0.
                    if (filler.PoiId > 0 && filler.PoiId == id) {
                        // A filler with a preset PoiId only ever fills that id and is passed over
                        // for every other id.
                        filler = filler.UseContent(out result);
                        filler = filler.SetUsedTimes(filler.UsedTimes + 1);
                        poiContentWasFilled = true;

                    } // Then use the first filler for which we did not specify poiId (as it means the number we need specifically)
                    else if (filler.PoiId == 0) {
                        // A filler with PoiId 0 takes any id, so list order decides priority: a
                        // generic filler listed before a preset one fills the preset's id first.
                        filler = filler.UseContent(out result);
                        filler = filler.SetUsedTimes(filler.UsedTimes + 1);
                        poiContentWasFilled = true;

                    }
                }

                updatedFills = updatedFills.Add(filler);
            }

            // If no filler qualified, result stays a default POIContent.
            _fills = updatedFills;

            return result;
        }
    }
}
