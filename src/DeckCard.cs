/*
 * Pairs a card id name with its count for JSON under idName and quantity.
 */
using System.Reflection;
using Newtonsoft.Json;

[System.Serializable]
[Obfuscation(ApplyToMembers = true, Exclude = false)]
public class DeckCard
{
	[JsonProperty(PropertyName = "idName")]
	public string idName;

	[JsonProperty(PropertyName = "quantity")]
	public int quantity;	
}
