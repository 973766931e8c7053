/*
 * Lists why a game can end: zero health, an empty deck, tutorial end, concession, timer or a
 * player leaving.
 */
using EpicServerCore;
using UnityEngine;
using System;

using Newtonsoft.Json.Linq;


namespace EpicServerCore
{
[System.Serializable]
[System.Reflection.Obfuscation(ApplyToMembers=true,Exclude=false)]
public enum EndGameReason
{
	ZeroHealth,
	DeckEmpty,
	TutorialEnd,
	Concede,
	Timer,
	Left
}
}
