using EpicServerCore;
using EpicClient.ServerCore.EC_Classes.Serialization;
using System;
using EC.Cards;
using EC.Cards.Data;
using EC.Cards.Testing;
using EpicClient.Cards;
using Newtonsoft.Json.Linq;
using qualenia_json;

namespace EpicServerCore
{
	public interface IGameController 
	{
		void StartGame();
		void ExecuteMove( GameMove move , Boolean isOpp=false);
		void AddCardToLocation(string cardName, CardLocation location);
		void SetGold(int amount);
		void Draw(int amount, TargetSelectorPlayerEnum player);
		void Discard(int amount, bool opponent=true);
	}
}
