/*
 * Holds what one map node contains (a weight, a quantity, store or encounter names and several
 * flags) as a value whose setters are protected. Each Set method copies the instance through the
 * copy constructor and changes only the fields it names, so the caller must keep the returned
 * object while the original stays unchanged.
 */
using System;
using Qualenia.Xml;
using System.Reflection;

namespace EpicCampaignCore
{
	/// <summary>
	/// Each POI or NODE on the map holds a specific type of content. It may be a store, empty 
	/// roam to random event or a random encounter.
	/// </summary>
	[Serializable, Obfuscation(ApplyToMembers = true, Exclude = false)]
	public class POIContent
	{
		public POIContent()
		{
		}
		/// <summary>
		/// Copies every property; EncounterData is a class, so both instances then share one
		/// encounter object.
		/// </summary>
		public POIContent(POIContent state)
		{
			this.Weight = state.Weight;
			this.Qty = state.Qty;
			this.UsedTimes = state.UsedTimes;
			this.IsEmpty = state.IsEmpty;
			this.IsStart = state.IsStart;
			this.IsBoss = state.IsBoss;
			this.IsFleeAllowed = state.IsFleeAllowed;
			this.StoreType = state.StoreType;
			this.EncounterName = state.EncounterName;
			this.EncounterData = state.EncounterData;
		}
		[FromXml]
		public float Weight {
			get;
			protected set;
		}

		[FromXml]
		public int Qty {
			get;
			protected set;
		}
		[FromXml]
		public string StoreType {
			get;
			protected set;
		}
		[FromXml]
		public string EncounterName {
			get;
			protected set;
		}
		public PoiEncounterData EncounterData {
			get;
			protected set;
		}
		public int UsedTimes {
			get;
			protected set;
		}
		public bool IsEmpty {
			get;
			protected set;
		}
		public bool IsStart {
			get;
			protected set;
		}
		public bool IsBoss {
			get;
			protected set;
		}
		public bool IsFleeAllowed {
			get;
			protected set;
		}
		/// <summary>
		/// Replaces the count rather than adding to it, so a caller records one use by passing
		/// UsedTimes + 1.
		/// </summary>
		public POIContent SetUsedTimes(int usedTimes)
		{
			var newContent = new POIContent(this) { UsedTimes = usedTimes };
			return newContent;
		}
		public POIContent SetEmpty()
		{
			// Empty, start and boss entries all reset Weight and Qty to 1, but flags set earlier
			// on the copy are kept.
			var newContent = new POIContent(this) { Weight = 1, Qty = 1, IsEmpty = true };
			return newContent;
		}
		public POIContent SetStart()
		{
			var newContent = new POIContent(this) { Weight = 1, Qty = 1, IsStart = true };
			return newContent;
		}
		public POIContent SetBoss()
		{
			var newContent = new POIContent(this) { Weight = 1, Qty = 1, IsBoss = true, IsFleeAllowed = false };
			return newContent;
		}

		/// <summary>
		/// Only sets IsFleeAllowed to false; nothing random happens here.
		/// </summary>
		public POIContent SetRandomFlee()
		{
			var newContent = new POIContent(this) { IsFleeAllowed = false };
			return newContent;
		}

		public POIContent SetEncounterData(PoiEncounterData data)
		{
			var newContent = new POIContent(this) { EncounterData = data };
			return newContent;
		}
		public override string ToString()
		{
			return string.Format("[POIContent: IsEmpty={0}, IsStart={1}, IsBoss={2}, StoreType={3}, EncounterName={4}]", IsEmpty, IsStart, IsBoss, StoreType,EncounterName);
		}
	}
}
