/*
 * Provides three IView implementations that the game drives with UI updates. NullView ignores
 * every call and stands in for players without a registered view. ViewBase turns each call into a
 * C# event for a UI to subscribe to. On a phase update it also raises a phase-specific prompt
 * event when its own player holds the initiative, which needs InitUi to have set Me first.
 * ViewManager keeps one view per player id and sends InitUi only to the named player's view. It
 * broadcasts every other call to all registered views, and its Execute method maps ViewAction
 * objects onto those calls.
 */
using System;
using System.Collections.Generic;

namespace EpicServerCore
{
    /// <summary>
    /// Every member is a no-op, so a caller can use it without checking whether a player has a
    /// view.
    /// </summary>
    public class NullView : IView
    {
        public IView UnderlyingView = null;
        public void InitUi(PlayerData player, PlayerData opp)
        {
        }

        public void SetPlayer(PlayerData player)
        {
        }

        public void SetCards(CardData[] cards)
        {
        }

        public void SetPhase(PhaseInfo phaseInfo)
        {
        }

        public void ResolveEffects(List<EffectInfo> queue, EffectQueueEnum queueEnum)
        {
        }

        public void MoveCards(CardData[] cards, MoveCardReason reason)
        {
        }

        public void PhaseChanged(PhaseInfo phase)
        {
        }

        public void EndGame(int winnerId, EndGameReason reason)
        {
        }

        public void DealDamage(EffectTarget target, int damage, string uiEffectId)
        {
        }

        public void DealDamage(Dictionary<EffectTarget, int> damageData, string uiEffectId)
        {
        }

        public void SetStatusText(string message)
        { 
        }
    }
    /// <summary>
    /// Each IView call updates state where needed and raises the matching event. With no
    /// subscribers nothing happens, because every raising method returns early on a null handler.
    /// </summary>
    public class ViewBase : IView
    {
		public IGameController GameController { get; set; }
        /// <summary>
        /// Set only by InitUi; until then SetPhase treats the view as having no player and raises
        /// no prompt.
        /// </summary>
        public PlayerData Me;
        public PlayerData Opponent;
        public ViewBase() { }
        public ViewBase(IGameController gameController)
        {
            GameController = gameController;
        }

        public event Action<PlayerData, PlayerData> InitUiAction;
        void OnInitUi(PlayerData player, PlayerData opp)
        {
            if (InitUiAction == null)
                return;
            InitUiAction(player, opp);
        }

        /// <summary>
        /// Stores both players before raising the event, so handlers and later SetPhase calls
        /// already see them.
        /// </summary>
        public void InitUi(PlayerData player, PlayerData opp)
        {
            Me = player;
            Opponent = opp;
            OnInitUi(player, opp);
        }

        public event Action<PlayerData> SetPlayerAction;

        void OnSetPlayer(PlayerData player)
        {
            if (SetPlayerAction == null)
                return;
            SetPlayerAction(player);
        }
        
        public void SetPlayer(PlayerData player)
        {
            OnSetPlayer(player);
        }

        public event Action<CardData[]> SetCardsAction;

        void OnSetCards(CardData[] cards)
        {
            if (SetCardsAction == null)
                return;
            SetCardsAction(cards);
        }

        public void SetCards(CardData[] cards)
        {
            OnSetCards(cards);
        }
        
        public event Action<PhaseInfo> SetPhaseAction;

        void OnSetPhase(PhaseInfo phaseInfo)
        {
            if (SetPhaseAction == null)
                return;
            SetPhaseAction(phaseInfo);
        }

        /// <summary>
        /// After the phase event, the phase's prompt goes to this view's own event when its player
        /// holds the initiative outside trigger resolution; otherwise the null-input event is raised.
        /// </summary>
        public void SetPhase(PhaseInfo phaseInfo)
        {
            OnSetPhase(phaseInfo);
            // Me is null before InitUi, so a phase update that arrives first only raises the
            // null-input event.
            if (Me == null || phaseInfo.ResolvingTriggers || phaseInfo.InitiativePlayerId != Me.Id)
            {
                OnNullInput();
                return;
            }
            // The same action-card list goes unchanged to whichever prompt handler the phase
            // selects.
            var cards = phaseInfo.ActionCards;
            switch (phaseInfo.Phase)
            {
                case GamePhaseEnum.Cur_MainPhase: OnDoMain(cards); break;
                case GamePhaseEnum.Opp_EndPhase: OnDoOppEndPhase(cards); break;
                case GamePhaseEnum.Attack_Cur_Events: OnDoAttackCurr(cards); break;
                case GamePhaseEnum.Attack_Opp_Events: OnDoAttackOpp(cards); break;
                case GamePhaseEnum.Block: OnDoBlock(cards); break;
                case GamePhaseEnum.Block_Cur_Events: OnDoBlockCurr(cards); break;
                case GamePhaseEnum.Block_Opp_Events: OnDoBlockOpp(cards); break;
                case GamePhaseEnum.Assign_Damage_Cur: OnDoAssignDamageCurr(cards); break;
                case GamePhaseEnum.Assign_Damage_Opp: OnDoAssignDamageOpp(cards); break;
                // Phases without a prompt, such as the effect-resolution steps, count as no input
                // for this player.
                default: OnNullInput(); break;
            }
        }

        public event Action<IList<ActionCard>> AssignDamageOppAction;
        void OnDoAssignDamageOpp(IList<ActionCard> cards)
        {
            if (AssignDamageOppAction == null)
                return;
            AssignDamageOppAction(cards);
        }

        public event Action<IList<ActionCard>> AssignDamageCurrAction;
        void OnDoAssignDamageCurr(IList<ActionCard> cards)
        {
            if (AssignDamageCurrAction == null)
                return;
            AssignDamageCurrAction(cards);
        }

        public event Action<IList<ActionCard>> BlockOppAction;
        void OnDoBlockOpp(IList<ActionCard> cards)
        {
            if (BlockOppAction == null)
                return;
            BlockOppAction(cards);
        }

        public event Action<IList<ActionCard>> BlockCurrAction;
        void OnDoBlockCurr(IList<ActionCard> cards)
        {
            if (BlockCurrAction == null)
                return;
            BlockCurrAction(cards);
        }

        public event Action<IList<ActionCard>> AttackOppAction;
        void OnDoAttackOpp(IList<ActionCard> cards)
        {
            if (AttackOppAction == null)
                return;
            AttackOppAction(cards);
        }

        public event Action<IList<ActionCard>> BlockAction;
        void OnDoBlock(IList<ActionCard> cards)
        {
            if (BlockAction == null)
                return;
            BlockAction(cards);
        }

        public event Action<IList<ActionCard>> AttackCurrAction;
        void OnDoAttackCurr(IList<ActionCard> cards)
        {
            if (AttackCurrAction == null)
                return;
            AttackCurrAction(cards);
        }

        public event Action<IList<ActionCard>> MainAction;
        void OnDoMain(IList<ActionCard> cards)
        {
            if (MainAction == null)
                return;
            MainAction(cards);
        }

        public event Action<IList<ActionCard>> OppEndPhaseAction;
        void OnDoOppEndPhase(IList<ActionCard> cards)
        {
            if (OppEndPhaseAction == null)
                return;
            OppEndPhaseAction(cards);
        }

        public event Action NullInputAction;
        void OnNullInput()
        {
            if (NullInputAction == null)
                return;
            NullInputAction();
        }

        /// <summary>
        /// Receives every queue passed to ResolveEffects, together with which queue it is, not only
        /// trigger queues.
        /// </summary>
        public event Action<List<EffectInfo>, EffectQueueEnum> ResolveTriggersAction;
        public void ResolveEffects(List<EffectInfo> queue, EffectQueueEnum queueEnum)
        {
            if (ResolveTriggersAction == null)
                return;
            ResolveTriggersAction(queue, queueEnum);

        }

        public event Action<CardData[], MoveCardReason> MoveCardsAction;

        public void MoveCards(CardData[] cards, MoveCardReason reason)
        {
            if (MoveCardsAction == null)
                return;
            MoveCardsAction(cards, reason);
        }

        public event Action<PhaseInfo> PhaseChangedAction;

        public void PhaseChanged(PhaseInfo phase)
        {
            if (PhaseChangedAction == null)
                return;
            PhaseChangedAction(phase);
        }

        public event Action<int, EndGameReason> EndGameAction;

        public void EndGame(int winnerId, EndGameReason reason)
        {
            if (EndGameAction == null)
                return;
            EndGameAction(winnerId, reason);
        }

        public event Action<Dictionary<EffectTarget, int>, string> DealDamageAction;
        public void DealDamage(Dictionary<EffectTarget, int> damageData, string uiEffectId)
        {
            if (DealDamageAction == null)
                return;
            DealDamageAction(damageData, uiEffectId);
        }

        public event Action<string> StatusTextAction;

        public void SetStatusText(string message)
        {
            if (StatusTextAction == null)
                return;
            StatusTextAction(message);
        }
    }

    /// <summary>
    /// Acts as one IView over many, so the game can call it like a single view.
    /// </summary>
    public class ViewManager : IView
    {
        public ViewManager()
        {
            Views = new Dictionary<int, IView>();
        }
        /// <summary>
        /// Keyed by player id; RegisterView keeps it to one view per id.
        /// </summary>
        private Dictionary<int, IView> Views
        {
            get; set;
        }

        /// <summary>
        /// Registering a second view for the same player throws instead of replacing the first.
        /// </summary>
        public void RegisterView(GamePlayer player, IView view)
        {
            if (Views.ContainsKey(player.PlayerId))
                throw new InvalidOperationException("View already registered");
            Views.Add(player.PlayerId, view);
        }

        /// <summary>
        /// Unknown ids get a new NullView that is not stored, so calls on it are dropped and a
        /// later RegisterView for that id still succeeds.
        /// </summary>
        public IView GetView(int playerId)
        {
            if (Views.ContainsKey(playerId))
                return Views[playerId];
            
            return new NullView();
        }

        /// <summary>
        /// Only the initialised player's view gets InitUi, so each view learns its own Me; both
        /// sides need one call each. A player without a view gets a NullView and the call is
        /// dropped.
        /// </summary>
        public void InitUi(PlayerData player, PlayerData opp)
        {
            GetView(player.Id).InitUi(player, opp);
        }

        /// <summary>
        /// Broadcast: every registered view receives the same player data, whichever player it
        /// belongs to.
        /// </summary>
        public void SetPlayer(PlayerData player)
        {
            foreach (var v in Views.Values)
                v.SetPlayer(player);
        }

        public void SetCards(CardData[] cards)
        {
            foreach (var v in Views.Values)
                v.SetCards(cards);
        }

        /// <summary>
        /// Every view gets the phase, and each ViewBase then checks the initiative itself to decide
        /// whether to prompt its own player.
        /// </summary>
        public void SetPhase(PhaseInfo phaseInfo)
        {
            foreach (var v in Views.Values)
                v.SetPhase(phaseInfo);
        }

        public void ResolveEffects(List<EffectInfo> queue, EffectQueueEnum queueEnum)
        {
            foreach (var v in Views.Values)
                v.ResolveEffects(queue, queueEnum);
        }

        public void MoveCards(CardData[] cards, MoveCardReason reason)
        {
            foreach (var v in Views.Values)
                v.MoveCards(cards, reason);
        }

        public void PhaseChanged(PhaseInfo phase)
        {
            foreach (var v in Views.Values)
                v.PhaseChanged(phase);
        }

        public void EndGame(int winnerId, EndGameReason reason)
        {
            foreach (var v in Views.Values)
                v.EndGame(winnerId, reason);
        }

        public void DealDamage(Dictionary<EffectTarget, int> damageData, string uiEffectId)
        {
            foreach (var v in Views.Values)
                v.DealDamage( damageData, uiEffectId);
        }

        public void SetStatusText(string message)
        {
            foreach (var v in Views.Values)
                v.SetStatusText(message);
        }

        /// <summary>
        /// Translates a ViewAction into the matching IView call. The checks are independent ifs,
        /// and an action of a type not tested here, such as a heal or gold action, is ignored.
        /// InitUi goes to one player's view, while every other branch broadcasts.
        /// </summary>
        public void Execute(ViewAction action)
        {
            if(action is StatusTextAction)
            {
                var m = (StatusTextAction)action;
                SetStatusText(m.Message);
            }
            if (action is InitUiAction)
            {
                var m = (InitUiAction)action;
                InitUi(m.Player, m.Opponent);
            }
            if (action is SetPlayerAction)
            {
                var m = (SetPlayerAction)action;
                SetPlayer(m.Player);
            }
            if (action is SetCardsAction)
            {
                var m = (SetCardsAction)action;
                SetCards( m.Cards);
            }
            if (action is DealDamageAction)
            {
                var m = (DealDamageAction)action;
                DealDamage( m.DamageData, m.UiEffectId);
            }
            if (action is MoveCardsAction)
            {
                var m = (MoveCardsAction)action;
                MoveCards( m.Cards, m.Reason);
            }
            if (action is PhaseChangeAction)
            {
                var m = (PhaseChangeAction)action;
                PhaseChanged( m.PhaseInfo);
            }
        }
    }
}
