/*
 * Holds the Gt and Eq thresholds and a target selector. Init reads the attributes from XML and
 * parses the TargetSelector child through the card repository.
 */
using System.Xml;
using Qualenia.Xml;

namespace EpicServerCore
{
	public class CardScriptCondition
	{
		public TargetSelector targetSelector;
		
		public CardScriptCondition()
		{			
		}
		
		[FromXml(PropertyName = "Gt")]
		public int Gt { get; set; }
		
		[FromXml(PropertyName = "Eq")]
		public int Eq { get; set; }

		public void Init(XmlElement conditionElement)
		{
			this.SetAttributesFromXml(conditionElement);
			targetSelector = CardScriptController.cardRepository.ParseTargetSelector(conditionElement.GetRequiredElement("TargetSelector"), false);
		}
	}
}
