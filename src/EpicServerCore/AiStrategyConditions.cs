/*
 * Declares the kinds of action an AI can take and which side an AI target may be on.
 */
using System;
using EpicServerCore;
using Newtonsoft.Json;

namespace EpicServerCore
{
[Serializable]
public enum AiActionType
{
	Play,
	UsePower,
	Attack,
	Block,
	Target
}

public enum AiTargetMode
{
	Opponent,
	Ai,
	Any
}
}
