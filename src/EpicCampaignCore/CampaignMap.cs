using System;
using System.Linq;
using System.Collections.Immutable;
using System.Reflection;

namespace EpicCampaignCore
{
	/// <summary>
	/// Campaign map class is responsible for having a reference of all pois and available roads in the POI.
	/// It also keeps a track of the amount of moves player could take on a map.
	/// </summary>
	[Serializable, Obfuscation(ApplyToMembers = true, Exclude = false)]
	public class CampaignMap
	{
		/// <summary>
		/// TotalPOIs is counted once from the list given here. CurrentPOI starts null, and
		/// MovesTaken and TotalMoves start at zero.
		/// </summary>
		public CampaignMap(ImmutableList<PointOfInterest> pois, ImmutableList<Road> roads)
		{
			this.POIs = pois;
			this.Roads = roads;
			this.TotalPOIs = pois.Count;
		}
		/// <summary>
		/// Shares the same immutable lists and POI reference with the source. Every change below
		/// builds on this copy, so the source map is never altered.
		/// </summary>
		public CampaignMap(CampaignMap state)
		{
			this.TotalPOIs = state.TotalPOIs;
			this.MapImage = state.MapImage;
			this.TotalMoves = state.TotalMoves;
			this.MovesTaken = state.MovesTaken;
			this.POIs = state.POIs;
			this.Roads = state.Roads;
			this.CurrentPOI = state.CurrentPOI;
		}

		public int TotalPOIs { get; private set; }
		public string MapImage { get; private set; }
		/// <summary>
		/// reserving this for the players total moves.
		/// </summary>
		public int TotalMoves { get; private set; }
		/// <summary>
		/// player's moves taken in current campaign.
		/// </summary>
		public int MovesTaken { get; private set; }
		/// <summary>
		/// Getting a list of point of interests on map.
		/// </summary>
		/// <value>The POI.</value>
		public ImmutableList<PointOfInterest> POIs { get; private set; }
		/// <summary>
		/// Getting a list of roads(connections between poi) on map.
		/// </summary>
		/// <value>The roads.</value>
		public ImmutableList<Road> Roads { get; private set; }
		/// <summary>
		/// Getting current POI
		/// </summary>
		/// <value>The POI.</value>
		public PointOfInterest CurrentPOI { get; private set; }
		/// <summary>
		/// Only moves the marker. MovesTaken is not counted, unlike TakeMove.
		/// </summary>
		public CampaignMap SetCurrentPOI(PointOfInterest poi)
		{
			var newMap = new CampaignMap(this) { CurrentPOI = poi };
			return newMap;
		}

		/// <summary>
		/// Single throws unless exactly one POI has this id.
		/// </summary>
		public CampaignMap TakeMove(int destinationPOI)
		{
			var poi = POIs.Single(p => p.Id == destinationPOI);
			return TakeMove(poi);
		}

		/// <summary>
		/// Returns a copy one move further, so 3 moves taken become 4. TotalMoves is left as it is.
		/// </summary>
		public CampaignMap TakeMove(PointOfInterest destinationPOI)
		{
			var map = new CampaignMap(this);
			map.CurrentPOI = destinationPOI;
			map.MovesTaken++;
			return map;
		}
		public override string ToString()
		{
			return string.Format("[CampaignMap: TotalPOIs={0}, MapImage={1}, TotalMoves={2}, MovesTaken={3}, POIs={4}, Roads={5}, CurrentPOI={6}]", TotalPOIs, MapImage, TotalMoves, MovesTaken, POIs, Roads, CurrentPOI);
		}
	}
}
