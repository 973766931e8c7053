/*
 * Builds a named check from an XML element, turning each child element into a condition through
 * the card repository, then tests it against the game state. Execute sets Passed when all
 * conditions hold and Type is true, or when some condition fails and Type is false. With no
 * conditions, Passed keeps its prior value.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Qualenia.Xml;

namespace EpicServerCore
{
	public class Assert
	{
		public Assert()
		{
		}
		
		public Assert(XmlElement assertElement)
		{
			Type = true;
			Passed = false;
			Conditions = new List<Condition>();
			
			this.SetAttributesFromXml(assertElement);

			foreach (XmlElement child in assertElement.GetElements())
			{
				Conditions.Add(CardScriptController.cardRepository.GetCondition(child));
			}
		}
		
		[FromXml(PropertyName = "Name")]
		public string Name { get; set; }
		
		[FromXml(PropertyName = "Type")]
		public bool Type { get; set; }
		
		public bool Passed { get; set; }
		
		public List<Condition> Conditions { get; set; }
		
		public void Execute(GameContext gameContext)
		{
			if (Conditions != null && Conditions.Count > 0)
			{
				bool conditionsResult = Conditions.TrueForAll(c => c.IsMet(null, gameContext.State));
				Passed = (conditionsResult && Type);

				if (!conditionsResult && !Type)
				{
					Passed = true;
				}
			}
		}
		
		public Assert Clone()
		{
			// The clone leaves Conditions null, so Execute on a clone never changes Passed.
			return new Assert() { Name = Name, Type = Type, Passed = Passed };
		}		
	}
}
