/*
 * Declares shared game enums: card location and position, card type, game type, input kind, which
 * player a target selector means, damage type and constraint order. CardLocation and CardPosition
 * are written to and read from JSON by member name.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EpicServerCore
{
	[JsonConverter(typeof(StringEnumConverter))]
	[Obfuscation(ApplyToMembers=false, Exclude=true)]
	public enum CardLocation {
		/// <summary>
		/// Null is -1, so Hand is 0 and RevealDeck is 6.
		/// </summary>
		Null=-1,
		Hand,Deck,Discard,InPlay,SpellCast,RemovedFromGame,RevealDeck
	}

	[JsonConverter(typeof(StringEnumConverter))]
	public enum CardPosition
	{
		Prepared,
		Expended,
		Flipped,
		None
	}
	
	public enum CardType
	{
		Event,
		Champion
	}
	
	public enum GameType
	{
		Asynchronous=0,
		Realtime=1,
		Campaign=2,
		AI=3
	}
	
	public enum GameContextInputType
	{
		ResolveTrigger,
		CardInput,
		GameEnded
	}
	
	public enum TargetSelectorPlayerEnum {
		Player,
		Opponent,
		None,
		Current,
		Next,
		Initiative,
		Queue,
		Owner,
		Controller
	}
	
	public enum DamageType {
		Normal,
		Breakthrough,
		DeathTouch
	}
	
	public enum ConstraintType {
		HighLow,
		LowHigh,
		Either
	}
}
