/*
 * Reacts to phase changes by updating an initiative indicator and firing turn-start events. The
 * indicator is set to 1 when the local player holds initiative and 2 otherwise, and only when the
 * initiative player changes. Your-turn or opponent-turn events fire, after a short delay, on the
 * first phase seen and at each turn handover.
 */
using EpicServerCore;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class NextTurnPhaseManager : MonoBehaviour {

    public UnityEvent yourTurnEvents;
    public UnityEvent oppTurnEvents;
    private PhaseInfo mLastPhase;
    /// <summary>
    /// Starts at -1, so the first phase with any other initiative id sets the indicator.
    /// </summary>
    private int mLastInitiativePlayerId = -1;
    public AnimatorPropertyHelper initiativeHelper;

    IEnumerator _turnEventsInvokeCoroutine;

	public void OnPhaseChange(PhaseInfo phase)
	{
	    if (mLastInitiativePlayerId != phase.InitiativePlayerId)
	    {
	        mLastInitiativePlayerId = phase.InitiativePlayerId;

	        int initiativeIntFromPlayer = Battleboard.Instance.myPlayer.Player.Id == phase.InitiativePlayerId ? 1 : 2;
	        initiativeHelper.SetInt(initiativeIntFromPlayer);
	    }


        // A handover means the last recorded phase was Opp_EndPhase and the new one is
        // Cur_MainPhase with a different current player. mLastPhase only changes here or on end
        // phases, so the phases in between do not hide a handover.
        if (mLastPhase == null || (phase.Phase == GamePhaseEnum.Cur_MainPhase && mLastPhase.Phase == GamePhaseEnum.Opp_EndPhase && phase.CurrentPlayerId != mLastPhase.CurrentPlayerId))
        {
            mLastPhase = phase;

            // Stops a still-pending invocation so only the latest turn's events fire.
            if (_turnEventsInvokeCoroutine != null) {
                StopCoroutine(_turnEventsInvokeCoroutine);
            }

            _turnEventsInvokeCoroutine = InvokeDelay(phase);
            StartCoroutine(_turnEventsInvokeCoroutine);
        }
        else
        {
            if (phase.Phase == GamePhaseEnum.Opp_EndPhase)
                mLastPhase = phase;
        }
    }

	IEnumerator InvokeDelay(PhaseInfo phase) {
	    yield return new WaitForSeconds(0.2f);

        if (phase.CurrentPlayerId == Battleboard.Instance.myPlayer.Player.Id)
	        yourTurnEvents.Invoke();
        else
	        oppTurnEvents.Invoke();
	    _turnEventsInvokeCoroutine = null;
	}
}
