using System;
using Qualenia.Xml;
using System.Collections.Immutable;

namespace EpicCampaignCore
{
	/// <summary>
	/// This is in the generation class of poi point of interest content.
	/// Contains a structure for reading names of store/encounter names 
	/// that will be put into their appropriate contents with the right amount and weights.
	/// </summary>
	public class POIFiller
	{
		[FromXml]public string Type{ get; private set; }
		[FromXml]public int Qty{ get; private set; }
		[FromXml]public float Chance{ get; private set; }
		[FromXml]public int PoiId{ get; private set; }
		public int UsedTimes{ get; set; }

		/// <summary>
		/// Must be set before UseContent is called. A null list throws when Count is read.
		/// </summary>
		public ImmutableList<POIContent> contentList;

		public POIFiller ()
		{
		}
		public POIFiller (POIFiller state)
		{
			this.Type = state.Type;
			this.Qty = state.Qty;
			this.Chance = state.Chance;
			this.PoiId = state.PoiId;
			this.UsedTimes = state.UsedTimes;
			this.contentList = state.contentList;
		}

		public POIFiller SetContentList(ImmutableList<POIContent> cl)
		{
			var newFiller = new POIFiller(this);
			newFiller.contentList = cl;
			return newFiller;
		}

		public POIFiller SetUsedTimes(int ut){
			var newFiller = new POIFiller (this);
			newFiller.UsedTimes = ut;
			return newFiller;
		}

		/// <summary>
		/// An entry stays eligible while UsedTimes is below Qty. Its chance is 100 / Weight,
		/// so Weight 2 gives 50 and Weight 0.5 gives 200.
		/// </summary>
		public POIFiller UseContent(out POIContent content){
			var choices = ImmutableDictionary<int, float>.Empty;
			for (int i = 0; i < contentList.Count; i++)
				if (contentList [i].Qty > contentList [i].UsedTimes)
					choices = choices.Add (i, (1 / contentList [i].Weight) * 100);
			
			var decide = new DecisionMaker ();
			int choice = decide.Decide (choices);

			// Choice keys are the original list indices, so they index contentList directly.
			content = contentList [choice];
			// Only the returned content is marked as a boss. The stored entry keeps its flags and
			// gets only its count raised.
			if (Type == "boss") 
				content = content.SetBoss ();
			// Rebuilds the list with just the chosen entry's UsedTimes raised by one. The filler's
			// own UsedTimes stays untouched.
			var newList = ImmutableList<POIContent>.Empty;
			for (int i = 0; i < contentList.Count; i++) {
				var temp = contentList [i];
				if (choice == i)
					temp = temp.SetUsedTimes (temp.UsedTimes + 1);
				newList = newList.Add (temp);
			}
			return new POIFiller (this) { contentList = newList };
		}
		public override string ToString()
		{
			return string.Format("[POIFiller: Poi={0}, Type={1}, Qty={2}, Chance={3}, UsedTimes={4}]", PoiId, Type, Qty, Chance, UsedTimes);
		}
	}
}
