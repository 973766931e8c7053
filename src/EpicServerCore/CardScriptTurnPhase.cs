/*
 * Reads one scripted turn phase from XML: a comma-separated Id attribute of game phases, then
 * child elements sorted by name. ResolveEffect children become effects and Test children become
 * tests. Any other child is resolved to an action by its element name and initialized from that
 * element. Clone copies only the phase ids and cloned tests, leaving Actions and Effects null.
 */
using System.Collections.Generic;
using System.Xml;
using com.belvaro;
using Qualenia.Xml;

namespace EpicServerCore
{
	public class CardScriptTurnPhase
	{
		public CardScriptTurnPhase()
		{
		}
		
		public CardScriptTurnPhase(XmlElement phaseElement)
		{
			Ids = new List<GamePhaseEnum>();
			Actions = new List<CardScriptAction>();
			Effects = new List<CardScriptEffect>();
			Tests = new List<CardTestData>();

			this.SetAttributesFromXml(phaseElement);

			var idsString = phaseElement.GetAttribute("Id");			
			if (!string.IsNullOrEmpty(idsString))
			{
				var values = idsString.Split(',');
				for(int i = 0; i < values.Length; i++)
				{
					// Parsing ignores case and throws on a name that is not a phase.
					Ids.Add((GamePhaseEnum)System.Enum.Parse(typeof(GamePhaseEnum), values[i], true));					
				}	
			}

			foreach(XmlElement element in phaseElement.GetElements())
			{
				if (element.Name == "ResolveEffect")
				{
					Effects.Add(new CardScriptEffect(element));
					continue;
				}

				if (element.Name == "Test")
				{
					Tests.Add(new CardTestData(element));
					continue;
				}

				// Any element not matched above is treated as an action.
				var actionName = element.Name;
				var action = CardScriptAction.GetInstance(actionName);
                action.Init(element);
				
				Actions.Add(action);
			}
		}

		public List<GamePhaseEnum> Ids { get; set; }
		
		public List<CardScriptAction> Actions { get; set; }

		public List<CardScriptEffect> Effects { get; set; }
		
		public List<CardTestData> Tests { get; set; }

		public CardScriptTurnPhase Clone()
		{
			CardScriptTurnPhase turnPhase = new CardScriptTurnPhase();
			turnPhase.Ids = new List<GamePhaseEnum>(Ids.ToArray());
			turnPhase.Tests = new List<CardTestData>();
			foreach (CardTestData cardTestData in Tests)
			{
				turnPhase.Tests.Add(cardTestData.Clone());
			}
			
			return turnPhase;
		}
	}
}
