/*
 * Copies a buff by testing its runtime type against three buff subclasses in turn and calling that
 * type's copy constructor; any other type, a plain BuffBase included, throws.
 */
using System;

namespace EpicServerCore
{
	public class BuffCloneFactory
	{        
		public static BuffBase Clone(BuffBase buff)
		{
			if (buff is ChampionStatsBuff)
			{
				return new ChampionStatsBuff((ChampionStatsBuff)buff);
			}
			if (buff is DamageBuff)
			{
				return new DamageBuff((DamageBuff)buff);
			}
            if (buff is ControllerBuff)
			{
                return new ControllerBuff((ControllerBuff)buff);
			}
			throw new Exception("Unknown buff type");
		}
	}
}
