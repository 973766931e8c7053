/*
 * Builds a catalogue of named card properties, such as factions, keywords, turn markers and
 * creature types, from an XML text and hands out copies bound to an owner. The static constructor
 * parses the XML once into a dictionary of template CardProperty objects, filling their fields
 * from the element attributes; Get looks up a template by name and wraps its settings in a new
 * CardProperty with the given owner, timing and source. CardProperty is a buff that adds a
 * lifetime, a visibility flag and a description, and its LifeTime decides through IsActive whether
 * the property counts for a card where it lies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Qualenia.Xml;

namespace EpicServerCore
{
	/// <summary>
	/// Card properties are factions, creature types, and other singular properites that can
	/// be applied to cards often.
	/// </summary>
	public class CardProperties
	{
		/// <summary>
		/// Each CardProperty element must have a Name, and its LifeTime, Visible and Description
		/// attributes fill the CardProperty members of the same names marked with FromXml. Names
		/// here must match the constants in CardProperty for lookups by constant to succeed, and
		/// the first element with a given name wins. Text in braces inside descriptions is kept as
		/// written, and &amp;quot; reaches the description as a plain quote once parsed.
		/// </summary>
		public static string PropertiesList =
@"<Properties>

  <!--Factions-->
  <CardProperty Name=""Evil"" Visible=""true"" Description=""This card counts as a card of the Evil {evil} alignment.""/>
  <CardProperty Name=""Wild"" Visible=""true"" Description=""This card counts as a card of the Wild {wild} alignment.""/>
  <CardProperty Name=""Sage"" Visible=""true"" Description=""This card counts as a card of the Sage {sage} alignment.""/>
  <CardProperty Name=""Good"" Visible=""true"" Description=""This card counts as a card of the Good {good} alignment.""/>

  <!--Readings-->
  <CardProperty Name=""Airborne"" LifeTime=""InPlay"" Visible=""true"" Description=""Airborne champions may only be blocked by other airborne champions.""/>
  <CardProperty Name=""Ambush"" Visible=""true"" Description=""You may play a champion with ambush any time you are allowed to play an event, including during an opponent's turn.""/>
  <CardProperty Name=""Blitz"" LifeTime=""InPlay"" Visible=""true"" Description=""Blitz champions may attack and use {expend} powers while deploying.""/>
  <CardProperty Name=""Breakthrough"" LifeTime=""InPlay"" Visible=""true"" Description=""If you assign damage from breakthrough champions to each blocker equal to their {defense}, any remaining damage from breakthrough champions may be assigned to the defending player.""/>
  <CardProperty Name=""FinalTasked"" LifeTime=""InPlay""/>
  <CardProperty Name=""Turned"" LifeTime=""InPlay""/>
  <CardProperty Name=""BrokenThisTurn""/>
  <CardProperty Name=""AttackedThisTurn""/>
  <CardProperty Name=""PlayedThisTurn""/>
  <CardProperty Name=""Righteous"" LifeTime=""InPlay"" Visible=""true"" Description=""When a righteous champion deals damage, you gain that much health.""/>
  <CardProperty Name=""Unbreakable"" LifeTime=""InPlay"" Visible=""true"" Description=""An unbreakable champion will not be put into the discard pile from a break effect or from damage.""/>
  <CardProperty Name=""Unblockable"" LifeTime=""InPlay"" Visible=""true"" Description=""Unblockable champions may not be blocked.""/>
  <CardProperty Name=""Untargetable"" LifeTime=""InPlay"" Visible=""true"" Description=""While an untargetable champion is in play, it may not be the &quot;target&quot; of an event, power, or ability.""/>
  <CardProperty Name=""Unbanishable"" LifeTime=""InPlay"" Visible=""true"" Description=""While an unbanishable champion is in play, it may not be banished.""/>
  <CardProperty Name=""DeathTouched"" LifeTime=""InPlay""/>
  <CardProperty Name=""DeathTouch""/>

  <!--In play-->
  <CardProperty Name=""Blocked""/>
  <CardProperty Name=""Attacker""/>
  <CardProperty Name=""Blocker""/>
  <CardProperty Name=""Deploying"" LifeTime=""InPlay"" Visible=""true"" Description=""Your champions are deploying until you start your turn with them in play. A deploying champion can't attack or use {expend} powers, but it can block.""/>

  <!--Creature types-->
  <CardProperty Name=""Angel"" Visible=""true"" Description=""This champion counts as an Angel.""/>
  <CardProperty Name=""Ape"" Visible=""true"" Description=""This champion counts as an Ape.""/>
  <CardProperty Name=""Construct"" Visible=""true"" Description=""This champion counts as a Construct.""/>
  <CardProperty Name=""Dragon"" Visible=""true"" Description=""This champion counts as a Dragon.""/>
  <CardProperty Name=""Dinosaur"" Visible=""true"" Description=""This champion counts as a Dinosaur""/>
  <CardProperty Name=""Demon"" Visible=""true"" Description=""This champion counts as a Demon""/>
  <CardProperty Name=""Djinn"" Visible=""true"" Description=""This champion counts as a Djinn""/>
  <CardProperty Name=""Fairy"" Visible=""true"" Description=""This champion counts as a Fairy""/>
  <CardProperty Name=""Gargoyle"" Visible=""true"" Description=""This champion counts as a Gargoyle""/>
  <CardProperty Name=""Giant"" Visible=""true"" Description=""This champion counts as a Giant""/>
  <CardProperty Name=""Human"" Visible=""true"" Description=""This champion counts as a Human""/>
  <CardProperty Name=""Hydra"" Visible=""true"" Description=""This champion counts as a Hydra""/>
  <CardProperty Name=""Imp"" Visible=""true"" Description=""This champion counts as a Imp""/>
  <CardProperty Name=""Knight"" Visible=""true"" Description=""This champion counts as a Knight""/>
  <CardProperty Name=""Mage"" Visible=""true"" Description=""This champion counts as a Mage""/>
  <CardProperty Name=""Minotaur"" Visible=""true"" Description=""This champion counts as a Minotaur""/>
  <CardProperty Name=""Ogre"" Visible=""true"" Description=""This champion counts as a Ogre""/>
  <CardProperty Name=""Pegasus"" Visible=""true"" Description=""This champion counts as a Pegasus""/>
  <CardProperty Name=""Spirit"" Visible=""true"" Description=""This champion counts as a Spirit""/>
  <CardProperty Name=""Titan"" Visible=""true"" Description=""This champion counts as a Titan""/>
  <CardProperty Name=""Troll"" Visible=""true"" Description=""This champion counts as a Troll""/>
  <CardProperty Name=""Tyrant"" Visible=""true"" Description=""This champion counts as a Tyrant""/>
  <CardProperty Name=""Unicorn"" Visible=""true"" Description=""This champion counts as a Unicorn""/>
  <CardProperty Name=""Vampire"" Visible=""true"" Description=""This champion counts as a Vampire""/>
  <CardProperty Name=""Wolf"" Visible=""true"" Description=""This champion counts as a Wolf""/>
  <CardProperty Name=""Wurm"" Visible=""true"" Description=""This champion counts as a Wurm""/>
  <CardProperty Name=""Zombie"" Visible=""true"" Description=""This champion counts as a Zombie""/>

  <CardProperty Name=""Token"" Visible=""true"" Description=""Token champions are treated just like normal champions, except when a token would leave play, it's removed from the game entirely. (Tokens can't go to someone's hand, deck, or discard pile.)""/>

  <!--Player-->
  <CardProperty Name=""CannotAttack"" LifeTime=""InPlay""/>
  <CardProperty Name=""CantPass"" LifeTime=""InPlay""/>
<CardProperty Name=""MustBlock"" LifeTime=""InPlay""/>
  <CardProperty Name=""MustAttack"" LifeTime=""InPlay""/>
</Properties>";

		/// <summary>
		/// Templates keyed by Name with the default, case-sensitive comparer; filled only by the
		/// static constructor and read by Get.
		/// </summary>
		private static Dictionary<string, CardProperty> Properties = new Dictionary<string, CardProperty>();

		/// <summary>
		/// Runs once, before the first use of CardProperties; if the XML fails to parse, this and
		/// every later use of the type throw TypeInitializationException.
		/// </summary>
		static CardProperties()
		{
			var xml = PropertiesList;
			var doc = new XmlDocument();
			doc.LoadXml(xml);
			foreach(var elem in doc.DocumentElement.GetElements())
			{
				// The template is created with its name first, then SetAttributesFromXml copies
				// the element's attributes onto its FromXml members.
				var name = elem.GetRequiredAttribute("Name");
				var prop = new CardProperty(name);
				prop.SetAttributesFromXml(elem);
				// A later element with an already seen name is ignored, so the first definition is
				// the one Get returns copies of.
				if (!Properties.ContainsKey(name)) 
				{
					Properties.Add(name, prop);
				}
			}
		}

		/// <summary>
		/// Looks up the template case-sensitively, so an unknown name throws KeyNotFoundException.
		/// Each call returns a new object, so changing OwnerId or OwnedByPlayer on the result
		/// leaves the template and other copies alone.
		/// </summary>
		public static CardProperty Get(int ownerId, string name, bool ownedByPlayer =false, BuffTiming timing = BuffTiming.Permanent, GameCard source = null) 
		{
			return new CardProperty(ownerId, Properties[name], source, ownedByPlayer, timing);
		}
	}

	/// <summary>
	/// A property instance is a buff carrying the catalogue settings of one name plus the owner,
	/// timing and source it was issued for.
	/// </summary>
	[Serializable]
    [ObfuscationAttribute(Exclude = false, ApplyToMembers = true)]
    public class CardProperty : BuffBase, IEquatable<CardProperty> 
    {
        /// <summary>
        /// These constants are the Name values used in the XML, for passing to Get or comparing
        /// with a buff's Name.
        /// </summary>
        public const string FactionEvil = "Evil";
        public const string FactionWild = "Wild";
        public const string FactionSage = "Sage";
        public const string FactionGood = "Good";

		// Actions
		public const string Deploying = "Deploying";
        public const string Airborne = "Airborne";
        public const string Blitz = "Blitz";
        public const string Unbreakable = "Unbreakable";
		public const string Untargetable = "Untargetable";
        public const string Unblockable = "Unblockable";
		public const string Ambush = "Ambush";
        public const string FinalTasked = "FinalTasked";
        public const string Turned = "Turned";
        public const string Breakthrough = "Breakthrough";
        public const string Unbanishable = "Unbanishable";
        public const string Righteous = "Righteous";
        public const string DeathTouch = "DeathTouch";
        public const string DeathTouched = "DeathTouched";
        public const string Attacker = "Attacker";
		public const string Blocker = "Blocker";
        public const string AttackedThisTurn = "AttackedThisTurn";
        public const string PlayedThisTurn = "PlayedThisTurn";
        public const string BrokenThisTurn = "BrokenThisTurn";
        public const string MustBlock = "MustBlock";
        public const string MustAttack = "MustAttack";
        public const string Blocked = "Blocked";
        // Player
        public const string CannotAttack = "CannotAttack";
        public const string CantPass = "CantPass";

        // Creature Types
        public const string Angel = "Angel";
        public const string Ape = "Ape";
        public const string Construct = "Construct";
        public const string Dragon = "Dragon";
        public const string Dinosaur = "Dinosaur";
        public const string Demon = "Demon";
        public const string Djinn = "Djinn";
        public const string Fairy = "Fairy";
        public const string Gargoyle = "Gargoyle";
        public const string Giant = "Giant";
        public const string Human = "Human";
        public const string Hydra = "Hydra";
        public const string Imp = "Imp";
        public const string Knight = "Knight";
        public const string Mage = "Mage";
        public const string Minotaur = "Minotaur";
        public const string Ogre = "Ogre";
        public const string Pegasus = "Pegasus";
        public const string Spirit = "Spirit";
        public const string Titan = "Titan";
        public const string Troll = "Troll";
        public const string Tyrant = "Tyrant";
        public const string Unicorn = "Unicorn";
        public const string Vampire = "Vampire";
        public const string Wolf = "Wolf";
        public const string Wurm = "Wurm";
        public const string Zombie = "Zombie";

        // Other card types
        public const string Token = "Token";

	    /// <summary>
	    /// Chosen per name in the XML; IsActive reads it to decide where the property counts.
	    /// </summary>
	    [Qualenia.Xml.FromXml(PropertyName = "LifeTime")]
		public PropertyLifeTime LifeTime;
	    [Qualenia.Xml.FromXml(PropertyName = "Visible")]
		public bool Visible;
	    /// <summary>
	    /// Starts as an empty string rather than null, for entries whose XML has no Description.
	    /// </summary>
	    [Qualenia.Xml.FromXml(PropertyName = "Description")]
		public string Description = string.Empty;

        public CardProperty() {
		}

		/// <summary>
		/// Used by the static constructor to create a template: owner -1, not owned by a player, no
		/// source and Permanent timing.
		/// </summary>
		public CardProperty(string name) :base(name)
		{
		}

		/// <summary>
		/// Takes the name from the template and the owner, source and timing from the arguments,
		/// then copies the template's lifetime, visibility and description, so the result carries
		/// the catalogue settings without sharing the template object.
		/// </summary>
		public CardProperty(int ownerId, CardProperty property, GameCard source, bool ownedByPlayer = false, BuffTiming timing = BuffTiming.Permanent) : base(property.Name, ownerId, ownedByPlayer, source, timing)
		{
			Duration = timing;
			LifeTime = property.LifeTime;
			Visible = property.Visible;
			Description = property.Description;
		}

		/// <summary>
		/// Copies the buff fields through the base copy constructor and the three catalogue fields
		/// here.
		/// </summary>
		public CardProperty(CardProperty src) : base(src)
		{
			Description = src.Description;
			LifeTime = src.LifeTime;
			Visible = src.Visible;
		}

		/// <summary>
		/// Each source check runs only when this property has a non-empty source, so one with no
		/// source matches an otherwise equal property from any source, while the reverse comparison
		/// does check the source. This overload is chosen only when the argument's static type is
		/// CardProperty; comparisons made through BuffBase, such as BuffMap's list removal, use the
		/// base Equals.
		/// </summary>
		public bool Equals(CardProperty other)
        {
            if (other == null)
            {
                return false;
            }
            if (!Name.Equals(other.Name, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (OwnerId != other.OwnerId)
            {
                return false;
            }
            if (OwnedByPlayer != other.OwnedByPlayer)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(SourceName) && !SourceName.Equals(other.SourceName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(SourceStringId) && !SourceStringId.Equals(other.SourceStringId, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return Duration == other.Duration;
        }

		/// <summary>
		/// Name alone feeds the hash, as in the base class but with 19: 42 * 19 = 798, plus the
		/// Name hash.
		/// </summary>
		public override int GetHashCode()
        {
            const int hash = 42;
            var code = hash;
            code = (code * (19)) + Name.GetHashCode();
            return code;
        }

		/// <summary>
		/// Shows the name and timing, for example "Airborne : Permanent".
		/// </summary>
		public override string ToString()
		{
			return $"{Name} : {Duration}";
		}

		/// <summary>
		/// Everywhere counts in any location, and InPlay counts only while the card is in play; any
		/// other LifeTime value throws ArgumentOutOfRangeException.
		/// </summary>
		public bool IsActive(GameCard card)
		{
			switch (LifeTime)
			{
				case PropertyLifeTime.Everywhere:
					return true;
				case PropertyLifeTime.InPlay:
					return card.Location == CardLocation.InPlay;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
