using System.Linq;

namespace EpicServerCore
{
    public static class StateExtensions
    {
        /// <summary>
        /// Are there any champion with continuous in play for this game?
        /// (the sole purpose of this is to be called VIA scripts)
        /// Normaly you shouldn't use this method outside of scripts
        /// </summary>
        public static bool HasContinuousCardInPlay(this GameState state)
        {
            // Checks the same rule ResolveContinuousEffects uses to find the cards whose
            // continuous abilities it runs.
            return state.AllCards.Any(c => c.Abilities.Any(a => a is ContinuousAbility) && c.Location == CardLocation.InPlay);
        }
    }
}
