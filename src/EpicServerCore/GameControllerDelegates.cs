/*
 * Callback signatures for a move just executed and for input once handled.
 */
namespace EpicServerCore
{
    public delegate void MoveExecutedDelegate(GameMove move, bool isOpp, GameState state);

    public delegate void InputHandledDelegate(GameContext gameContext);
}
