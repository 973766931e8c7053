/*
 * Reads one scripted test from XML: optional gating conditions from a Conditions child, and an
 * assert for each other child. Execute completes at most once per instance. If any gating
 * condition fails, it returns and can be tried again later. Otherwise it runs every assert and
 * marks the test completed.
 */
using System.Collections.Generic;
using System.Xml;
using Qualenia.Xml;

namespace EpicServerCore
{
	public class CardTestData
	{
		public CardTestData()
		{			
		}
		
		public CardTestData(XmlElement testElement)
		{
			Asserts = new List<Assert>();
			Conditions = new List<Condition>();

			this.SetAttributesFromXml(testElement);

			if (testElement.HasElement("Conditions"))
			{
				foreach (XmlElement child in testElement.GetChildElement("Conditions").GetElements())
				{
					Conditions.Add(CardScriptController.cardRepository.GetCondition(child));
				}
			}

			foreach (XmlElement child in testElement.GetElements())
			{
				if (child.Name == "Conditions")
				{
					continue;
				}
				Asserts.Add(new Assert(child));
			}
		}

		[FromXml(PropertyName = "Description")]
		public string Description { get; set; }

		public bool Completed { get; set; }
		
		public List<Assert> Asserts { get; set; }
		
		public List<Condition> Conditions { get; set; }
		
		public void Execute(GameContext gameContext)
		{
			if (Completed)
			{
				return;
			}

			// With no conditions, or a null list as on a clone, the asserts run without any gate.
			if (Conditions != null && Conditions.Count > 0 && !Conditions.TrueForAll(c => c.IsMet(null, gameContext.State)))
			{
				return;
			}

			foreach (Assert assert in Asserts)
			{
				assert.Execute(gameContext);
			}

			Completed = true;
		}
		
		public CardTestData Clone()
		{
			CardTestData testToClone = new CardTestData();
			testToClone.Description = Description;
			// A completed test stays completed in its clone, so the clone's Execute does nothing.
			testToClone.Completed = Completed;

			testToClone.Asserts = new List<Assert>();

			foreach (Assert assert in Asserts)
			{
				testToClone.Asserts.Add(assert.Clone());
			}

			return testToClone;
		}
	}
}
