using System;
using Qualenia.Xml;
using System.Xml;
using System.Reflection;

namespace EpicCampaignCore
{
	/// <summary>
	/// Road leads to a connection between two POIs and make them allowable roads in the 
	/// campaign map.
	/// </summary>
	[Serializable, Obfuscation(ApplyToMembers = true, Exclude = false)]
	public class Road
	{
		public Road()
		{
		}
		public Road(Road state)
		{
			this.PoiStart = state.PoiStart;
			this.PoiEnd = state.PoiEnd;
		}
		/// <summary>
		/// Both ids are PointOfInterest.Id values, given from start to end.
		/// </summary>
		public Road(int startPoiId, int endPoiId)
		{
			this.PoiStart = startPoiId;
			this.PoiEnd = endPoiId;
		}
		[FromXml]
		public int PoiStart { get; private set; }
		[FromXml]
		public int PoiEnd { get; private set; }
		[FromXml]
		public string Name { get;private set; }
		[FromXml]
		public bool CrossableOnce { get; private set; }

		/// <summary>
		/// Writes the XML values onto this instance itself before copying, unlike the other
		/// setters, which leave the receiver alone.
		/// </summary>
		public Road SetAttributes(XmlElement e){
			this.SetAttributesFromXml (e);
			return new Road (this);
		}

		public override string ToString()
		{
			return string.Format("[MapRoad: StartPoiId={0}, EndPoiId={1}]", PoiStart, PoiEnd);
		}
	}
}
