using System;
using System.Reflection;

namespace EpicCampaignCore
{
	/// <summary>
	/// A Point of Interest(POI) represents a node-point on the map that has road connections to other POIs. It would hold a 
	/// type of content either a store or a encounter.
	/// </summary>
	[Serializable, Obfuscation(ApplyToMembers = true, Exclude = false)]
	public class PointOfInterest
	{
		public PointOfInterest()
		{
		}
		/// <summary>
		/// ContainingMap is kept by reference. A POI and its map refer to each other, and copying
		/// one never updates the other.
		/// </summary>
		public PointOfInterest(PointOfInterest state)
		{
			this.Id = state.Id;
			this.Content = state.Content;
			this.IsVisited = state.IsVisited;
			this.ContainingMap = state.ContainingMap;
			this.IsCurrentPOI = state.IsCurrentPOI;
		}

		/// <summary>
		/// Gets the POI id.
		/// </summary>
		/// <value>The POI id.</value>
		public int Id { get; private set; }
		/// <summary>
		/// Gets the POI visitation status.
		/// </summary>
		/// <value><c>true</c> if this instance is visited; otherwise, <c>false</c>.</value>
		public bool IsVisited { get; private set; }
		/// <summary>
		/// Gets the content type for each POI
		/// </summary>
		public POIContent Content { get; private set; }

		/// <summary>
		/// Every change makes a new map, so this may point to an older map than the current one.
		/// </summary>
		public CampaignMap ContainingMap { get; private set; }

		/// <summary>
		/// Kept apart from CampaignMap.CurrentPOI, and neither updates the other.
		/// </summary>
		public bool IsCurrentPOI { get; private set; }

		public PointOfInterest SetId(int id)
		{
			var newPoi = new PointOfInterest(this) { Id = id };
			return newPoi;
		}
		public PointOfInterest SetPoiContent(POIContent poiContent)
		{
			var newPoi = new PointOfInterest(this) { Content = poiContent };
			return newPoi;
		}
		/// <summary>
		/// Returns a copy. The instance in the map's POIs list stays as it was until that list is
		/// replaced.
		/// </summary>
		public PointOfInterest SetVisitationStatus(bool isVisited)
		{
			var newPoi = new PointOfInterest(this) { IsVisited = isVisited };
			return newPoi;
		}
		public PointOfInterest SetPOIMap(CampaignMap map)
		{
			var newPoi = new PointOfInterest(this) { ContainingMap = map };
			return newPoi;
		}
		public PointOfInterest SetAsCurrentPOI(bool isCurrent)
		{
			var newPoi = new PointOfInterest(this) { IsCurrentPOI = isCurrent };
			return newPoi;
		}

		public override string ToString()
		{
			return string.Format("[POI: Id={0}, IsVisited={1}]", Id, IsVisited);
		}
	}
}
