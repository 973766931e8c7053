/*
 * Declares enums for how long a buff lasts, whether card data is a property or a buff, when a
 * delayed effect happens, and which effect queue an effect uses, Unknown included.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Reflection;

namespace EpicServerCore
{
[Obfuscation(ApplyToMembers=false, Exclude=true)]
public enum BuffTiming
{
	Permanent,
	Continuous,  
	TillEndOfTurn,
	TillRemoveFromPlay,
	TillStartOfTurn,
	TillEndOfCombat
}
	
public enum CardDataType
{
	Property,
	Buff
}

[Serializable]
public enum DelayedEffectTime
{
	Normal,
	EndOfTurnTrigger,
	EndOfTurnEffect,
	EndCombat,
	atEndOfCurrentEffect
}

[Serializable]
[Obfuscation(ApplyToMembers=false, Exclude=true)]
public enum EffectQueueEnum
{
	High,
	Normal,
	Low,
	Trigger1,
	Trigger2,
	DelayedEndOfTurnTrigger,
	DelayedEndOfTurnEffect,
	Unknown
}
}
