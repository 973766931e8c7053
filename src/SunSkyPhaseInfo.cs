/*
 * Serializable record pairing a game phase and turn owner with a sun-sky time value.
 */
using System;
using EpicServerCore;
using UnityEngine;

[Serializable]
public class SunSkyPhaseInfo
{
	public GamePhaseEnum Phase;
	public PlayerTurnEnum PlayerTurn;
	public float SunSkyTime;
}
