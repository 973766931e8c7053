using System;
using System.Reflection;

namespace EpicCampaignCore
{
	/// <summary>
	/// this class object is responsible for handing information related to a poi encounter.
	/// </summary>
	[Serializable, Obfuscation(ApplyToMembers = true, Exclude = false)]
	public class PoiEncounterData
	{
		public PoiEncounterData()
		{
		}
		/// <summary>
		/// EncounterState is shared by reference between copies, and the seed carries over
		/// unchanged.
		/// </summary>
		public PoiEncounterData(PoiEncounterData state)
		{
			this.EncounterName = state.EncounterName;
			this.EncounterResult = state.EncounterResult;
			this.EncounterState = state.EncounterState;
			this.EncounterSeed = state.EncounterSeed;
		}
		/// <summary>
		/// Gets the poi encounter name.
		/// </summary>
		/// <value>The name of the encounter.</value>
		public string EncounterName { get; private set; }

		/// <summary>
		/// Gets the POI encounter result. 
		/// After encounter result may be won, lost or fled.
		/// </summary>
		/// <value>The encounter result.</value>
		public string EncounterResult { get; private set; }

		/// <summary>
		/// Gets encounter state which is encounter's use for retrieving data in the encounter
		/// scene if the encounter is visited again.
		/// </summary>
		public AiSaveGame EncounterState { get; private set; }

		/// <summary>
		/// Gets POI Encounter seed. If the encounter is said to be visited again
		/// after leaving it once, the seed would be needed to load that certain random encounter scene again.
		/// </summary>
		public string EncounterSeed { get; private set; }

		/// <summary>
		/// The receiver is unchanged. Callers must keep the returned copy and store it back through
		/// POIContent.SetEncounterData for it to reach the POI.
		/// </summary>
		public PoiEncounterData SetName(string name)
		{
			var newData = new PoiEncounterData(this) { EncounterName = name };
			return newData;
		}
		public PoiEncounterData SetResult(string result)
		{
			var newData = new PoiEncounterData(this) { EncounterResult = result };
			return newData;
		}
		public PoiEncounterData SetState(AiSaveGame state)
		{
			var newData = new PoiEncounterData(this) { EncounterState = state };
			return newData;
		}
		/// <summary>
		/// State and seed are left out of this text.
		/// </summary>
		public override string ToString()
		{
			return string.Format("[POI Encounter Data: Name={0}, Result={1}]", EncounterName, EncounterResult);
		}
	}
	

}
