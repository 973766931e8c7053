/*
 * Picks attacking and blocking champions by exhaustive minimax over subsets. EvalAttack tries
 * every subset of eligible attackers and keeps the highest value, while EvalBlock answers each one
 * with the lowest-valued blocker subset. Each pairing goes through ResolveCombat, which builds a
 * new immutable BoardState. That state is then scored by setup.EvalFunc, or searched again through
 * EvalAttack while depth exceeds 1. Candidate lists are capped at four, so each side enumerates at
 * most 16 subsets per level.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.belvaro;

namespace EpicServerCore.ABLogic2 {
    public static class ABLogic {
        /// <summary>
        /// Returns the attacker subset whose best blocking reply still scores highest;
        /// AllCombinations always includes the empty subset, so not attacking is always a
        /// candidate.
        /// </summary>
        public static ABMove EvalAttack(ABSetup setup, int depth, BoardState state) {
            var atts = GetValidAttackers(state);
            var eval = MaxOf(AllCombinations(atts),
                movelist => EvalBlock(setup, depth, state, movelist).EvalValue,
                (v, movelist) => new ABMove(v, movelist));

            return eval;
        }

        /// <summary>
        /// Formats a list as comma-separated ToString values for the debug log lines.
        /// </summary>
        public static string tos<T>(ImmutableList<T> l)
        {

            return string.Join(",", l.Select(c=>c.ToString()).ToArray());
        }

        public static ABMove EvalBlock(ABSetup setup, int depth, BoardState state, ImmutableList<ChampionDef> attackers) {
            // With no attackers there is nothing to block, so the current state is scored as it is
            // and the move carries no blockers.
            if (attackers.Count == 0) {
                var v = setup.EvalFunc(state);
                if(setup.LogDebug)
                {
                    QualeniaLogger.Log("EvalBlock att:{0} blo: v:{1}", tos(attackers), v);
                }
                return new ABMove(v, ImmutableList<ChampionDef>.Empty);
            }
            // Every blocker subset is resolved, including no block at all. At depth 1 the result
            // is scored directly; higher depths search another EvalAttack from the resolved state.
            var blockers = GetValidBlockers(state, attackers);
            return MinOf(AllCombinations(blockers),
                movelist => {
                    var s = ResolveCombat(state, attackers, movelist);

                    var ret = depth <= 1 ? setup.EvalFunc(s) : EvalAttack(setup, depth - 1, s).EvalValue;
                    if(setup.LogDebug)
                    {
                        QualeniaLogger.Log("EvalBlock att:{0} blo:{1} v:{2}", tos(attackers), tos(movelist), ret);
                    }
                    return ret;
                },
                (v, movelist) => 
                    {
                        if(setup.LogDebug)
                        {
                            QualeniaLogger.Log("FINALEvalBlock att:{0} blo:{1} v:{2}", tos(attackers), tos(movelist), v);
                        }
                        return new ABMove(v, movelist);
                    }
                    );
        }

        public static BoardState ResolveCombat(BoardState start, ImmutableList<ChampionDef> attackers, ImmutableList<ChampionDef> blockers) {
            var attackDmg = attackers.Sum(def => def.Offense);
            // With no damage to deal, the state is returned unchanged and no attacker is expended.
            if (attackDmg == 0) {
                return start;
            }
            // For an unblocked attack, the full offense hits blocker health and the attackers are
            // expended; passing damage 0 leaves them unbroken.
            if (blockers.Count == 0) {
                return new BoardState(
                    start.AttackerHealth,
                    start.BlockerHealth - attackDmg,
                    RepositionAndBreak(start.AttackerChampions, attackers, 0, CardPosition.Expended),
                    start.BlockerChampions);
            }

            var blockDmg = blockers.Sum(c => c.Offense);
            // Only Breakthrough attackers push damage past blockers. Example: Breakthrough
            // offenses 5 and 2 against blocker defenses 3 and 1 give 7 - 4 = 3 off blocker health;
            // a negative result is clamped to 0 below.
            var breakthough = attackers.Where(a => a.Is("Breakthrough")).Sum(a => a.Offense) - blockers.Sum(b => b.Defense);
            if (breakthough < 0) {
                breakthough = 0;
            }
            return new BoardState(
                start.AttackerHealth,
                start.BlockerHealth - breakthough,
                RepositionAndBreak(start.AttackerChampions, attackers, blockDmg, CardPosition.Expended),
                RepositionAndBreak(start.BlockerChampions, blockers, attackDmg, CardPosition.Flipped));
        }

        private static ImmutableList<ChampionState> RepositionAndBreak(ImmutableList<ChampionState> start, ImmutableList<ChampionDef> l, int dmg, CardPosition pos) {
            // Splits champions by whether their Def is in the list. Members take the damage and
            // the new position, while others pass through unchanged. Broken members drop out, and
            // GroupBy emits groups in order of first appearance, so list order can change.
            return start.GroupBy(c => l.Contains(c.Def)).SelectMany(g => g.Key ? BestBreak(g.ToImmutableList(), dmg).Select(c => c.SetPosition(pos)) : g.Select(c => c)).ToImmutableList();
        }

        public static ImmutableList<ChampionState> BestBreak(ImmutableList<ChampionState> start, int damage) {
            // Damage is spent on the champions with the lowest CombatValue first.
            return ApplyDamage(start.OrderBy(c=>c.Def.Data.CombatValue).ToImmutableList(), damage);
        }

        /// <summary>
        /// Breaks champions from the front while damage covers their full Defense, then puts the
        /// leftover on the next one. Example: defenses 2, 3, 4 with damage 6 break the first two
        /// and leave the third with 1 damage.
        /// </summary>
        public static ImmutableList<ChampionState> ApplyDamage(ImmutableList<ChampionState> start, int damage) {
            if (start.Count == 0 || damage == 0) {
                return start;
            }
            var af = start[0];
            var defense = af.Def.Defense;
            if (damage >= defense) {
                return ApplyDamage(start.Skip(1).ToImmutableList(), damage - defense);
            }
            // An Unbreakable champion discards the leftover damage. In both cases the damaged
            // champion moves to the end and the rest are untouched.
            if (af.Is("Unbreakable")) {
                return start.Skip(1).ToImmutableList().Add(af);
            }
            return start.Skip(1).ToImmutableList().Add(af.AddDamage(damage));
        }

        /// <summary>
        /// The strict comparison keeps the first of equal values; an empty sequence passes
        /// float.MinValue and default(T) to best.
        /// </summary>
        public static R MaxOf<T, R>(IEnumerable<T> l, System.Func<T, float> f, System.Func<float, T, R> best) {
            var m = float.MinValue;
            T mT = default(T);
            foreach (var c in l) {
                var v = f(c);
                if (v > m) {
                    m = v;
                    mT = c;
                }
            }
            return best(m, mT) ;
        }

        public static R MinOf<T, R>(IEnumerable<T> l, System.Func<T, float> f, System.Func<float, T, R> best) {
            // Negates scores so the maximum search finds the minimum, then restores the sign
            // before calling best.
            return MaxOf(l, t => -(f(t)), (v, t) => best(-v, t));
        }

        public static ImmutableList<ChampionDef> GetValidAttackers(BoardState state) {
            var attackers = state.AttackerChampions.Where(c => c.Position == CardPosition.Prepared && (!c.Is("Deploying") || c.Is("Blitz"))).Select(c => c.Def).OrderByDescending(a => a.ChampionValue).ToImmutableList();
            // Above four attackers, only the two highest and two lowest valued are kept. Example:
            // six ranked 0..5 keep 0, 1, 4 and 5.
            if (attackers.Count > 4) {
                return attackers.Where((c, i) => i < 2 || i >= attackers.Count - 2).ToImmutableList();
            }
            return attackers;
        }

        public static ImmutableList<ChampionDef> GetValidBlockers(BoardState state, ImmutableList<ChampionDef> attackers) {
            var blockers = state.BlockerChampions.Where(c => c.CanBlock(attackers)).Select(c => c.Def).OrderByDescending(a => a.ChampionValue).ToImmutableList();
            if (blockers.Count > 4) {
                return blockers.Where((c, i) => i < 2 || i >= blockers.Count - 2).ToImmutableList();
            }
            return blockers;
        }

        public static bool CanBlock(this ChampionState blocker, ImmutableList<ChampionDef> attackers) {
            // On an empty attacker list both All checks are true, so no blocker qualifies.
            var allAirbone = attackers.All(c => c.Is("Airborne"));
            var allUnblockable = attackers.All(c => c.Is("Unblockable"));
            return blocker.Position == CardPosition.Prepared && (!allAirbone || blocker.Is("Airborne")) && !allUnblockable;
        }

        /// <summary>
        /// Yields every subset exactly once, with the empty one last. Each subset fixes its
        /// lowest-index element, recurses on the later elements and appends the fixed element at
        /// the end. Example: [a,b] yields [b,a], [a], [b], [].
        /// </summary>
        public static IEnumerable<ImmutableList<T>> AllCombinations<T>(ImmutableList<T> l) {
            if (l.Count == 0) {
                yield return ImmutableList<T>.Empty;
            } else if (l.Count == 1) {
                yield return l;
                yield return ImmutableList<T>.Empty;
            } else {
                for (int i = 0; i < l.Count; i++) {
                    var l1 = ImmutableList<T>.Empty.Add(l[i]);
                    foreach (var l2 in AllCombinations(l.GetRange(i + 1, l.Count - i - 1))) {
                        yield return l2.AddRange(l1);
                    }
                }
                yield return ImmutableList<T>.Empty;
            }
        }
    }
}
