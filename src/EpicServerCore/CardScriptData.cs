/*
 * Holds one scripted scenario: its id, enabled flag, texts, rules, opponents, player, completion
 * state and script. Clone copies the texts and completion, copies the rules into a new list and
 * clones each opponent. It leaves Player and Script unset and resets Enabled to true.
 */
using System.Collections.Generic;
using com.belvaro;
using Qualenia.Xml;

namespace EpicServerCore
{
	public class CardScriptData
	{
		public CardScriptData()
		{
			Enabled = true;
			AI = new List<CardScriptAI>();
			Rules = new List<string>();
		}

		[FromXml(PropertyName = "Id")]
		public string Id { get; set; }
		
		[FromXml(PropertyName = "Enabled")]
		public bool Enabled { get; set; }
		
		public string Name { get; set; }

		public string Description { get; set; }

		public string Background { get; set; }

		public List<string> Rules { get; set; }
		
		public List<CardScriptAI> AI { get; set; }

		public CardScriptPlayer Player { get; set; }		

		public bool Completed { get; set; }
		
		public string Script { get; set; }

		public CardScriptData Clone()
		{
			CardScriptData data = new CardScriptData();
			data.Id = Id;
			data.Name = Name;
			data.Description = Description;
			data.Background = Background;
			data.Completed = Completed;
			data.AI = new List<CardScriptAI>();
			foreach (CardScriptAI cardScriptAI in AI)
			{
				data.AI.Add(cardScriptAI.Clone());
			}
			
			data.Rules = new List<string>();
			// Each rule is a string, so this new list is separate from the original.
			foreach (string rule in Rules)
			{
				data.Rules.Add(rule);
			}			
			
			return data;
		}
	}
}
