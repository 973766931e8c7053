/*
 * Tracks whether the local player holds initiative on each phase change, remembering the last
 * value so that phases with no change return early.
 */
using UnityEngine;
using EpicServerCore;
using com.belvaro;

public class LightManager : MonoBehaviour
{
	public Transform lightObject;
	public Transform myLightPosition;
	public Transform oppLightPosition;

	public float moveTime;

    /// <summary>
    /// Starts true, so the first phase that gives the local player initiative counts as no change.
    /// </summary>
    private bool _prevMyTurn = true;

    public void OnPhaseChange(PhaseInfo phase)
    {
        if (Battleboard.Instance.myPlayer == null)
        {
            QualeniaLogger.LogWarning("[LightManager][OnPhaseChange] too early");
            return;
        }
        var myTurn = (phase.InitiativePlayerId == Battleboard.Instance.myPlayer.Player.Id);
        if (_prevMyTurn == myTurn) return;
        _prevMyTurn = myTurn;
    }
}
