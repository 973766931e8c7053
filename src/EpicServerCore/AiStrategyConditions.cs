using System;
using EpicServerCore;
using Newtonsoft.Json;
using qualenia_json;
using Com.BelvaRo;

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
