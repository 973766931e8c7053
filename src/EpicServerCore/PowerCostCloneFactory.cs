/*
 * Copies a power cost by its runtime type: break, coin and expend costs are rebuilt with no state
 * carried over, health and remove-counter costs go through their copy constructors, and any other
 * type throws.
 */
using System;

namespace EpicServerCore
{
	public class PowerCostCloneFactory
	{
		public static PowerCost Clone(PowerCost src)
		{
			if (src is BreakPowerCost)
			{
				return new BreakPowerCost();
			}
			if (src is CoinPowerCost)
			{
				return new CoinPowerCost();
			}
			if (src is ExpendPowerCost)
			{
				return new ExpendPowerCost();
			}
			if (src is HealthPowerCost)
			{
				return new HealthPowerCost((HealthPowerCost)src);
			}
			if (src is RemoveCounter)
			{
				return new RemoveCounter((RemoveCounter)src);
			}
			throw new Exception("Unknown power cost type");
		}
	}
}
