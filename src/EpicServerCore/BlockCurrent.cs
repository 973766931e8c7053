/*
 * Runs the current player's event window after blockers are declared and, once no action is taken,
 * sets up combat damage. If the current player has no combatants, combat ends and play returns to
 * MainPhase. If an action was taken, the window goes to the next player's BlockOpp. Otherwise the
 * current player's combatants become damage sources against the next player's combatants and the
 * next player. An AssignDamageEffect is then queued for the current player and the phase moves to
 * AssignDamageCurrent.
 */
using System;
using System.Linq;

namespace EpicServerCore
{
	[Serializable]
	public class BlockCurrent : GamePhase
	{
		#region Properties

		public override GamePhaseEnum Name
		{
			get { return GamePhaseEnum.Block_Cur_Events; }
		}

		#endregion

		#region Public methods

		public override GameContext Process(GameContext context)
		{
			//if all champions cannot block go player is defending
			if (!context.State.GetCombatants(context.State.CurrentPlayer.PlayerId).Any())
			{
				context = context.ExpireProperties(BuffTiming.TillEndOfCombat);
				context = ResetPassType(context, TargetSelectorPlayerEnum.Current);
				context = ResetPassType(context, TargetSelectorPlayerEnum.Next);
				
				context = context.SetPhase(new MainPhase(), context.State.CurrentPlayer.PlayerId).WithState(s => s.SetAttacking(false));

				if (AutoPass(context) || context.State.InitiativePlayer.PassType != PassEnum.None)
					return context.ResolveRighteous().Pass();

                return context.ResolveRighteous();
			}

			if (context.State.ActionTaken)
			{
				context = ResetPassType(context, TargetSelectorPlayerEnum.Next);
				context = context.SetPhase(new BlockOpp(), context.State.NextPlayer.PlayerId);
				if (AutoPass(context) || context.State.InitiativePlayer.PassType != PassEnum.None)
					return context.ResolveRighteous().Pass();

				return context.ResolveRighteous();
			}


			var deapApply = new AssignDamageEffect();

			var sources = context.State.GetCombatants(context.State.CurrentPlayer.PlayerId).Select(champion =>
			new DamageSource
			{
				CardId = champion.Id,
				Damage = champion.Offense(context.State, true),
				DamageType = champion.GetDamageType(context.State)
			}).ToList();

            GamePlayer player = context.State.NextPlayer;
			var targets = context.State.GetCombatants(player.PlayerId).Select(champ =>
			new DamageTarget
			{
				Id = champ.Id,
				Type = TargetType.Card,
				MaxDamage = champ.Defense(context.State)
			}).ToList();

			// Unlike the target list in AssignDamageCurrent, this one also holds the defending
			// player, with MaxDamage equal to their health, so damage can be assigned to the
			// player and not only to champions.
			targets.Add(new DamageTarget
			{
				Id = player.PlayerId,
				Type = TargetType.Player,
				MaxDamage = player.Health
			});

			deapApply.DamageSources = sources;
			deapApply.DamageTargets = targets;

			// The effect is queued before SetPhase, so ResolveEffectsQueue runs with
			// AssignDamageCurrent already set; ResolveRighteous is then applied to that result.
			context = context.AddEffect(deapApply, null, context.State.CurrentPlayer.PlayerId, queue: EffectQueueEnum.Normal).SetPhase(new AssignDamageCurrent(), context.State.CurrentPlayer.PlayerId).ResolveEffectsQueue();

			return context.ResolveRighteous();
		}

		public override ActionCard GetActionCard(GameCard card, GameState state, bool fast)
		{
			var ac = base.GetActionCard(card, state, fast);

			ac.CanPlay = CanPlay(card, state);
			ac.CanUsePowers = CanUsePowers(card, state);
			if (ac.CanUsePowers)
			{
				ac.Powers = GetCardPowers(card, state);
			}

			if (ac.CanPlay && !fast)
			{
				ac.Effect = GetEffects(card, state);
			}

			return ac;
		}
		#endregion
	}
}
