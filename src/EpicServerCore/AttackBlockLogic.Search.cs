using System;
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
    /// <summary>
    /// The search half of AttackBlockLogic. The attacking side, as in CombatState, is theirSide
    /// when myTurn is set and mySide otherwise; the planner (mySide) maximises the evaluation and
    /// the opponent minimises it.
    /// </summary>
    public static partial class AttackBlockLogic
    {
        /// <summary>
        /// Tries each set of up to evaluationDepth attackers, adding one able champion at a time
        /// after those already in moves, answers each set with the defender's best block and keeps
        /// the plan best for the attacking side.
        /// </summary>
        private static Plan AttackWithEveryPossibleChampion(BoardState state, int evaluationDepth, List<Move> moves,
            Func<BoardState, float> evaluationFunction, bool myTurn)
        {
            bool plannerAttacks = !myTurn;
            Plan best = moves.Count == 0
                ? new Plan(state, new List<Turn>(), evaluationFunction(state))
                : new Plan(state, moves).Concat(BlockWithEveryPossibleChampion(state, evaluationDepth, evaluationFunction, myTurn));
            if (moves.Count >= evaluationDepth)
            {
                return best;
            }

            BoardSide attackingSide = myTurn ? state.theirSide : state.mySide;
            int lastAttacker = moves.Count == 0 ? -1 : attackingSide.champions.FindIndex(c => c == moves[moves.Count - 1].champion);
            for (int i = lastAttacker + 1; i < attackingSide.champions.Count; i++)
            {
                ABChampion champion = attackingSide.champions[i];
                if (IsUnableToAttack(champion))
                {
                    continue;
                }
                BoardSide updated = attackingSide.UpdateChampion(champion.SetAsAttacking());
                BoardState next = myTurn ? state.ChangeTheirSide(updated) : state.ChangeMySide(updated);
                Plan plan = AttackWithEveryPossibleChampion(next, evaluationDepth,
                    moves.Concat(new[] { new Move(plannerAttacks, champion) }).ToList(), evaluationFunction, myTurn);
                if (plannerAttacks ? plan.resultHeuristic > best.resultHeuristic : plan.resultHeuristic < best.resultHeuristic)
                {
                    best = plan;
                }
            }
            return best;
        }

        /// <summary>
        /// Tries each set of able blockers against the declared attackers and keeps the result best
        /// for the blocking side. Blocking is a single decision, so the depth sets no limit here.
        /// </summary>
        private static Plan BlockWithEveryPossibleChampion(BoardState state, int evaluationDepth,
            Func<BoardState, float> evaluationFunction, bool myTurn)
        {
            BoardSide blockingSide = myTurn ? state.mySide : state.theirSide;
            List<ABChampion> able = blockingSide.champions.Where(c => !IsUnableToBlock(c)).ToList();
            Plan best = null;
            for (int mask = 0; mask < 1 << able.Count; mask++)
            {
                BoardSide updated = blockingSide;
                for (int i = 0; i < able.Count; i++)
                {
                    if ((mask & 1 << i) != 0)
                    {
                        updated = updated.UpdateChampion(able[i].SetAsBlocking());
                    }
                }
                Plan plan = ResolveCombat(myTurn ? state.ChangeMySide(updated) : state.ChangeTheirSide(updated), evaluationFunction, myTurn);
                if (best == null || (myTurn ? plan.resultHeuristic > best.resultHeuristic : plan.resultHeuristic < best.resultHeuristic))
                {
                    best = plan;
                }
            }
            return best;
        }

        /// <summary>
        /// Unblocked attacks hit the blocking side's life. Otherwise each pool of damage goes to the
        /// other group's champions in order, each taking up to what breaks it; attack damage left
        /// over hits the blocking side's life as far as it comes from breakthrough attackers.
        /// </summary>
        private static Plan ResolveCombat(BoardState state, Func<BoardState, float> evaluationFunction, bool myTurn)
        {
            CombatState combat = CombatState.CreateFromBoardState(state, myTurn);
            var moves = new List<Move>();
            int lifeDamage = 0;
            if (combat.blockers.Count == 0)
            {
                lifeDamage = combat.unassignedAttackDamage;
            }
            else
            {
                int breakthrough = combat.attackers.Where(c => c.isBreakthrough).Sum(c => c.offense);
                combat = Assign(combat, combat.blockers, true, moves, myTurn);
                combat = Assign(combat, combat.attackers, false, moves, myTurn);
                lifeDamage = Math.Min(Math.Max(combat.unassignedAttackDamage, 0), breakthrough);
            }
            BoardState result = state.UpdateFromCombatState(combat, myTurn).ResolveChampionDamage();
            result = myTurn
                ? result.ChangeMySide(result.mySide.DecrementLifeTotal(lifeDamage))
                : result.ChangeTheirSide(result.theirSide.DecrementLifeTotal(lifeDamage));
            return new Plan(result, moves.Count == 0 ? new List<Turn>() : new List<Turn> { new Turn(moves) }, evaluationFunction(result));
        }

        private static CombatState Assign(CombatState combat, List<ABChampion> targets, bool attackDamage, List<Move> moves, bool myTurn)
        {
            foreach (ABChampion target in targets.ToList())
            {
                int pool = attackDamage ? combat.unassignedAttackDamage : combat.unassignedBlockDamage;
                if (pool <= 0)
                {
                    break;
                }
                int damage = Math.Min(pool, Math.Max(target.defense - target.state.damage, 0));
                if (damage == 0)
                {
                    continue;
                }
                // Attack damage lands on the blockers, who belong to the planner when myTurn.
                moves.Add(new Move(attackDamage == myTurn, target, damage));
                combat = combat.AddDamageToChampion(target, damage);
            }
            return combat;
        }
    }
}
