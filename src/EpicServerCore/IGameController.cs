/*
 * Declares what a game controller offers: starting a game, executing a move for either side,
 * placing cards by name, setting gold, drawing and discarding.
 */
using EpicServerCore;
using System;
using Newtonsoft.Json.Linq;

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
