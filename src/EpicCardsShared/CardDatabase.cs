/*
 * Defines one card record (DbCard), a static slot for the whole card list, and a JSON converter
 * that builds DbCard objects from entries with capitalised keys, as in the sample below. The
 * converter loads each object into a JObject and copies the fields one by one. It trims most
 * strings and lowercases the category and text fields, so later comparisons can use lowercase
 * values. It only reads; writing a card through it throws.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EpicCardsShared
{
//    "Name": "Crucible Quill",
//	"StringId": "cruciblequill",
//	"Cost": 1,
//	"Alignment": "Life",
//	"Type": "Assist",
//	"Subtype": "",
//	"Offense": null,
//	"Defense": null,
//	"Rulings": "Cannot expend text - has no expend text.",
//	"RulesText": "Action: Expend Crucible Quill to choose a card you control\n, remove from play and return to owner's hand then gain control of a card with lesser value in play(equal values is not allowed).",
//	"DiscardPileText": "",
//	"GemColor": "",
//	"Rarity": "uncommon",
//	"IsFast": false,
//	"Expansion": "Freedoms Thorn",
//  "PoolQuantity": 0,
//  "InDeckQuantity": 0

public class DbCard
{
    [JsonProperty(PropertyName = "name")]
    public string name;
    [JsonProperty(PropertyName = "stringId")]
    public string stringId;
    [JsonProperty(PropertyName = "cost")]
    public int cost;
    [JsonProperty(PropertyName = "alignment")]
    public string alignment;
    [JsonProperty(PropertyName = "type")]
    public string type;
    [JsonProperty(PropertyName = "subtype")]
    public string subtype;
    /// <summary>
    /// Nullable because some cards have no offense or defense value; the converter stores null when
    /// the source value is null or empty.
    /// </summary>
    [JsonProperty(PropertyName = "offense")]
    public int? offense;
    [JsonProperty(PropertyName = "defense")]
    public int? defense;
    [JsonProperty(PropertyName = "rulings")]
    public string rulings;
    [JsonProperty(PropertyName = "rulesText")]
    public string rulesText;
    [JsonProperty(PropertyName = "discardPileText")]
    public string discardPileText;
    [JsonProperty(PropertyName = "gemColor")]
    public string gemColor;
    [JsonProperty(PropertyName = "rarity")]
    public string rarity;
    [JsonProperty(PropertyName = "isFast")]
    public bool isFast;
    [JsonProperty(PropertyName = "expansion")]
    public string expansion;
    [JsonProperty(PropertyName = "poolQuantity")]
    public int poolQuantity;
    [JsonProperty(PropertyName = "inDeckQuantity")]
    public int inDeckQuantity;

    /// <summary>
    /// A null offense or defense prints as an empty slot, e.g. "Crucible Quill (cruciblequill),
    /// cost: 1, life, assist (), of. , def. , uncommon".
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0} ({1}), cost: {2}, {3}, {4} ({5}), of. {6}, def. {7}, {8}",
            name, stringId, cost, alignment, type, subtype, offense, defense, rarity);
    }

}

public class CardDatabase
{
    /// <summary>
    /// Process-wide static array, null until a caller assigns it, and read by every user without
    /// locking.
    /// </summary>
    public static DbCard[] Cards;
}

class DeckBuilderCardConverter : JsonConverter
{
    /// <summary>
    /// The exact types this converter claims; CanConvert compares with ==, so subclasses of a
    /// listed type are not matched.
    /// </summary>
    private readonly Type[] _types;

    public DeckBuilderCardConverter(params Type[] types)
    {
        _types = types;
    }

    public override bool CanConvert(Type objectType)
    {
        return _types.Any(t => t == objectType);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
        JsonSerializer serializer)
    {
        // The whole object is loaded first so fields can be read by key in any order; every key
        // used below must be present, because a missing key gives a null token and the ToString
        // call then throws.
        JObject item = JObject.Load(reader);

        var card = new DbCard();
        // Name is only trimmed and StringId is kept verbatim, so ids keep their original case.
        card.name = item["Name"].ToString().Trim();
        card.stringId = item["StringId"].ToString();
        // A JSON null converts to an empty string, which leaves cost at 0; a non-numeric value
        // makes int.Parse throw.
        var cost = item["Cost"].ToString();
        if (!string.IsNullOrEmpty(cost)) {
            card.cost = int.Parse(cost);
        }
        // Stored lowercased, e.g. "Life" becomes "life", so comparisons against these fields must
        // use lowercase.
        card.alignment = item["Alignment"].ToString().Trim().ToLowerInvariant();
        card.type = item["Type"].ToString().Trim().ToLowerInvariant();
        card.subtype = item["Subtype"].ToString().Trim().ToLowerInvariant();
        // Same handling as cost, except an empty value gives null instead of 0: "Offense": 3 gives
        // 3, while "Offense": null gives null.
        var off = item["Offense"].ToString();
        if (!string.IsNullOrEmpty(off)) {
            card.offense = int.Parse(off);
        } else {
            card.offense = null;
        }
        var def = item["Defense"].ToString();
        if (!string.IsNullOrEmpty(def)) {
            card.defense = int.Parse(def);
        } else {
            card.defense = null;
        }
        card.gemColor = item["GemColor"].ToString().Trim().ToLowerInvariant();
        card.rarity = item["Rarity"].ToString().Trim().ToLowerInvariant();
        // Rulings, rules text and discard pile text are lowercased too, so they lose their
        // capitals.
        card.rulings = item["Rulings"].ToString().Trim().ToLowerInvariant();
        card.rulesText = item["RulesText"].ToString().Trim().ToLowerInvariant();
        card.discardPileText = item["DiscardPileText"].ToString().Trim().ToLowerInvariant();
        card.expansion = item["Expansion"].ToString().Trim().ToLowerInvariant();
        // Only true or false, in any case, parse; any other text, including the empty string from
        // a JSON null, throws FormatException.
        card.isFast = Boolean.Parse(item["IsFast"].ToString().Trim().ToLowerInvariant());
        // poolQuantity and inDeckQuantity are not read, so they stay 0; DeckItem(DbCard) then
        // turns that 0 into a count of one.
        return card;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // Serializing a DbCard while this converter is registered throws.
        throw new NotSupportedException();
    }
}

}
