/*
 * Plain data holders describing the input a game context awaits: the input kind and phase, plus,
 * for active inputs, the acting player and either pending effects or playable action cards.
 */
using System.Collections.Generic;

namespace EpicServerCore
{
    public class GameContextInput
    {
        public GameContextInputType InputType;
        public GamePhase Phase;
    }

    public abstract class GameContextActiveInput : GameContextInput
    {
        public GamePlayer ActivePlayer;
    }

    public class GameContextEffectInput : GameContextActiveInput
    {
        public List<EffectInfo> EffectQueue;
    }

    public class GameContextCardInput : GameContextActiveInput
    {
        public IList<ActionCard> Actions;
    }
}
