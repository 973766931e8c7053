/*
 * Adapts the controller to a networked match. Setup(GameState) rebuilds the context from a given
 * state and marks it restored, so StartGame does not start it a second time. The local player is
 * found by matching each player's NetId with the logged-in user id. That player gets the real view
 * and the first slot in InitUiAction; the opponent gets a NullView. On a move failure,
 * OnNetworkAbnormalState is raised after the base report.
 */
using System;
using com.belvaro;

namespace EpicServerCore
{
    public class NetworkGameController : GameController
    {
        public Action<Exception> OnNetworkAbnormalState;

        /// <summary>
        /// Only Setup(GameState) sets this; while false, StartGame calls context.StartGame.
        /// </summary>
        public bool isRestored = false;

        public NetworkGameController()
        {
        }

        public void Setup(GameState state)
        {
            log.Log("Setup with state: state: [{0}]", state);
            context = new GameContext(state);
            viewManager = new ViewManager();

            isRestored = true;
        }

        public void SetInputMode()
        {
            HandleInputMode(context);
        }

        public override void StartGame()
        {
            log.Log("Start game");
            if (!isRestored)
                context = context.StartGame();
            // Phase descriptions are loaded from the state's config on every start, restored or
            // not.
            PhaseDescription.InitPhasesDescriptions(context.State.Config.XmlLoader);

            gameLogger.LogItem("Game started", true);
            gameLogger.LogItem($"Start of {context.State.CurrentPlayer.Name}'s turn", true);

            OnGameStarted();
        }

        public void InitUI()
        {
            QualeniaLogger.LogWarning("[InitUI]");
            // If Players[0] is not the logged-in user, Players[1] is treated as local without
            // checking its NetId.
            var playerFirst = context.State.Players[0].NetId == LoginInfo.Instance.UserId ? context.State.Players[0] : context.State.Players[1];
            var playerSecond = context.State.Players[0].NetId == LoginInfo.Instance.UserId ? context.State.Players[1] : context.State.Players[0];
            context = context.AddAction(new InitUiAction(context.State.GetPlayerData(playerFirst.PlayerId, true), context.State.GetPlayerData(playerSecond.PlayerId, true)));
            // Only the actions are drained here; input mode is left to SetInputMode.
            context = ExecuteActions(context);
        }

        public void RegisterView(IView view)
        {
            if (State.Players[0].NetId == LoginInfo.Instance.UserId)
            {
                RegisterView(State.Players[0], view);
                // The opponent's NullView keeps calls that target either player id working.
                RegisterView(State.Players[1], new NullView());
            }
            else
            {
                RegisterView(State.Players[0], new NullView());
                RegisterView(State.Players[1], view);
            }
        }

        protected override void OnAbnormalState(Exception exception)
        {
            base.OnAbnormalState(exception);
            if (OnNetworkAbnormalState != null)
                OnNetworkAbnormalState(exception);
        }
    }
}
