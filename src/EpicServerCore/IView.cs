/*
 * Declares what a game view must show: player and card state, the phase and its changes, effect
 * queues, card moves, damage per target, game end and status text.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using EpicServerCore;

namespace EpicServerCore {
public interface IView
{
	void InitUi(PlayerData player, PlayerData opp);
	void SetPlayer(PlayerData player);
	void SetCards(CardData[] cards);
	void SetPhase(PhaseInfo phaseInfo);
	void ResolveEffects(List<EffectInfo> queue, EffectQueueEnum queueEnum);
	void MoveCards(CardData[] cards, MoveCardReason reason);
	void PhaseChanged(PhaseInfo phase);
	void EndGame(int winnerId , EndGameReason reason);
	void DealDamage(Dictionary<EffectTarget,int> damageData,string uiEffectId);
	void SetStatusText(string message);
}
}
