/*
 * Holds a fixed draw order as comma-separated names, a repeat count and a random flag, which
 * default to empty, 1 and false.
 */
using System;
using com.belvaro;
using Qualenia.Xml;

namespace EpicServerCore
{
	public class CardScriptStackDeck
	{
		public CardScriptStackDeck()
		{
			Cards = string.Empty;
			Repeat = 1;
			Random = false;
		}
		
		[FromXml(PropertyName = "Cards")]
		public string Cards { get; set; }
		
		[FromXml(PropertyName = "Repeat")]
		public int Repeat { get; set; }
		
		[FromXml(PropertyName = "Random")]
		public bool Random { get; set; }
	}
}
