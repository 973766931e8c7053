/*
 * Maps the current phase, and whether it is this player's turn, to a sky time. The first phaseInfo
 * entry matching both sets the stepper's TargetTime; with no match the time is left unchanged.
 */
using EpicServerCore;
using UnityEngine;
using UnityEngine.UI;


public class SunSkyPhaseManager : MonoBehaviour
{
	public SunSkyPhaseInfo[] phaseInfo;
	public Battleboard battleBoard;

	public SunSkyTimeStepper sunSkyTimer;

	public void Apply(PhaseInfo phaseInfo)
	{
		PlayerTurnEnum turnStatus = (phaseInfo.CurrentPlayerId == battleBoard.myPlayer.Player.Id) ? PlayerTurnEnum.MyTurn : PlayerTurnEnum.OppTurn;

		foreach (SunSkyPhaseInfo info in this.phaseInfo)
		{
			if (info.Phase == phaseInfo.Phase && info.PlayerTurn == turnStatus)
			{
				sunSkyTimer.TargetTime = info.SunSkyTime;
				return;
			}
		}
	}
}
