/*
 * Returns the context unchanged without running the base step, so it records no turn numbers; its
 * description appends a fixed label to the acting player's name.
 */
using System.Reflection;

namespace EpicServerCore
{
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	public class GainGoldMove : GameMove
	{
		public GainGoldMove()
    	{
    	}

    	public override GameContext Execute(GameContext context)
    	{
      		return context;
    	}

    	public override string GetDescription(GameState state)
    	{
      		return base.GetDescription(state) + string.Format(" | Gain gold");
    	}
  	}
}
