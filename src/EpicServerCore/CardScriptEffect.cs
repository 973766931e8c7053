/*
 * Reads a resolve effect from XML: its Id, an optional target selector, and conditions. The
 * conditions come both from a Conditions child and from any child whose name starts with If.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Qualenia.Xml;

namespace EpicServerCore
{
	public class CardScriptEffect
	{
		public CardScriptEffect(XmlElement effectElement)
		{
			Conditions = new List<Condition>();
			this.SetAttributesFromXml(effectElement);
			foreach (XmlElement child in effectElement.GetElements())
			{
				if (child.Name == "TargetSelector")
				{
					TargetSelector = CardScriptController.cardRepository.ParseTargetSelector(effectElement.GetChildElement("TargetSelector"), false);
				}

				if (child.Name == "Conditions")
				{
					foreach (XmlElement conditionElement in child.GetElements())
					{
						Conditions.Add(CardScriptController.cardRepository.GetCondition(conditionElement));
					}
				}
				
				// IndexOf equal to zero means the name begins with "If".
				if (child.Name.IndexOf("If") == 0)
				{
					Conditions.Add(CardScriptController.cardRepository.GetCondition(child));
				}
			}
		}

		[FromXml(PropertyName = "Id")]
		public string Id { get; set; }
		
		public TargetSelector TargetSelector { get; set; }

		public List<Condition> Conditions { get; set; }
	}
}
