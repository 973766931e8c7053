/*
 * Builds the runtime state for a damage-assignment effect: the damage sources, the possible
 * targets, and a suggested split of damage between them. The constructor fills sources and targets
 * either from an event effect's fixed values or from the effect's preset lists. GetEffectInfo
 * reports them, and for combat damage it computes assignments with GetAssignments. GetAssignments
 * spreads each attacker's offense over the defending champions, lowest defense first. Any
 * Breakthrough excess goes to the defending player. It also sets Auto when the split needs no
 * player choice. GetNextTarget and GetUnassignedDamage work out the remaining capacity from the
 * assignments made so far.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace EpicServerCore
{
    [Serializable]
    [System.Reflection.Obfuscation(ApplyToMembers = true, Exclude = false)]
    public class AssignDamageEffectContext : EffectContext
    {
        /// <summary>
        /// True only for contexts built from an effect with fixed Sources. It stops GetEffectInfo
        /// from proposing assignments.
        /// </summary>
        public bool EventEffect;

        public AssignDamageEffectContext(int playerId, Effect eff, GameCard source, EffectQueueEnum queue, GameState state) : base(playerId, eff, source, queue, state)
        {
        }

        /// <summary>
        /// For event-style effects, a target's MaxDamage is the champion's defense or the player's
        /// health. All sources share the damage type of the source card: its champion damage type,
        /// or Normal if the source card is not a champion.
        /// </summary>
        public AssignDamageEffectContext(int playerId, AssignDamageEffect effect, GameCard source, EffectQueueEnum queue, GameState state) : base(playerId, effect, source, queue, state)
        {
            Effect = effect;
            if (effect.Sources != null)
            {
                Sources = new List<DamageSource>();
                Targets = new List<DamageTarget>();
                var damageType = source is Champion ? ((Champion)source).GetDamageType(state) : DamageType.Normal;
                Targets = effect.TargetSelector.GetEffectTargets(state, source, true, -1).Select(t =>
                                    new DamageTarget
                                    {
                                        Id = t.Id,
                                        MaxDamage = t.TargetType == TargetType.Card
                                                    ? state.GetCard<Champion>(t.Id).Defense(state)
                                                    : state.GetPlayer(t.Id).Health,
                                        Type = t.TargetType
                                    }).ToList();
                // Extra fixed amounts are dropped so that no target gets more than one source. For
                // example, Sources {3,2,1} with two targets yields sources of 3 and 2.
                if (effect.Sources.Length > Targets.Count)
                {
                    for (int i = 0; i < Targets.Count; i++)
                    {
                        Sources.Add(new DamageSource { CardId = source.Id, Damage = effect.Sources[i], DamageType = damageType });
                    }
                }
                else
                {
                    Sources.AddRange(effect.Sources.Select(s => new DamageSource() { CardId = source.Id, Damage = s, DamageType = damageType }));
                }

                EventEffect = true;
            }
            else
            {
                Sources = effect.DamageSources;
                Targets = effect.DamageTargets;
            }

            // Assignments always starts empty. Execute later commits whatever list is here.
            Assignments = new List<DamageAssignment>();
        }

        /// <summary>
        /// Deep-copies every list, so a copy made by WithQueue can be changed without touching the
        /// original.
        /// </summary>
        public AssignDamageEffectContext(AssignDamageEffectContext src) : base(src)
        {
            EventEffect = src.EventEffect;
            Sources = src.Sources.Select(s => new DamageSource(s)).ToList();
            Targets = src.Targets.Select(t => new DamageTarget(t)).ToList();
            Assignments = src.Assignments.Select(a => new DamageAssignment(a)).ToList();
            Auto = src.Auto;
        }

        public List<DamageSource> Sources { get; set; }

        public List<DamageTarget> Targets { get; set; }

        public List<DamageAssignment> Assignments { get; set; }

        public bool Auto { get; set; }

        public override EffectContext WithQueue(EffectQueueEnum queue)
        {
            return new AssignDamageEffectContext(this) { Queue = queue };
        }

        /// <summary>
        /// The Assignments initializer runs before Auto is read. The Auto value reported here
        /// therefore reflects what GetAssignments has just set.
        /// </summary>
        public override EffectInfo GetEffectInfo(GameState state)
        {
            return new AssignDamageEffectInfo
            {
                Id = Id,
                Stackable = Effect.Stackable,
                Description = Effect.Description,
                Targets = Targets,
                Sources = Sources,
                Assignments = EventEffect ? new List<DamageAssignment>() : GetAssignments(state),
                Auto = Auto,
                EventEffect = EventEffect,
                StringId = Effect.StringId,
                SourceName = Source == null ? string.Empty : Source.Name,
                SourceStringId = Source == null ? string.Empty : Source.StringId,
                SourceId = Source == null ? -1 : Source.Id
            };
        }

        /// <summary>
        /// The player is the first player target, or null if there is none. Champions are sorted by
        /// the combat evaluator from highest to lowest. Sources are treated as attacking champions.
        /// </summary>
        private List<DamageAssignment> GetAssignments(GameState state)
        {
            var player =
                Targets.Where(t => t.Type == TargetType.Player)
                .Select(t => state.GetPlayer(t.Id)).FirstOrDefault();
            var champions =
                Targets.Where(t => t.Type == TargetType.Card)
                .Select(t => state.GetCard<Champion>(t.Id)).OrderByDescending(c => new BreakCombatTargetEvaluator().Evaluate(new EffectTarget(c.Id, TargetType.Card), state, false)).ToList();

            var attackers = Sources.Select(t => state.GetCard<Champion>(t.CardId)).ToList();
            var assignments = ImmutableList<DamageAssignment>.Empty;
            if (!attackers.Any())
            {
                Auto = true;
                return assignments.ToList();
            }
            // If no champion stands in the way and no attacker is Blocked, each attacker's full
            // offense goes to the player. With no player target, the list stays empty, yet Auto is
            // still set.
            if (!champions.Any() && !attackers.Any(c => c.Is(state, "Blocked")))
            {
                if (player != null)
                {
                    foreach (var attacker in attackers)
                    {
                        assignments =
                            assignments.Add(new DamageAssignment
                            {
                                Damage = attacker.Offense(state, true),
                                DamageType = attacker.GetDamageType(state),
                                SourceId = attacker.Id,
                                TargetId = player.PlayerId,
                                TargetType = TargetType.Player
                            });
                    }
                }
                Auto = true;
                return assignments.ToList();
            }
            var damage = attackers.Sum(c => c.Offense(state, true));
            var breakthroughDamage = attackers.Where(s => s.GetDamageType(state) == DamageType.Breakthrough)
                .Sum(s => s.Offense(state, true));
            var defense = champions.Sum(c => c.Defense(state));
            // Auto is set when total offense covers total defense, or when there is only one
            // defending champion.
            Auto = damage >= defense || (champions.Count == 1 && attackers.Count() == 1) || (champions.Count == 1);
            // The champions list never shrinks, so this either visits every attacker or, when
            // there are no champions, none.
            foreach (var attacker in attackers.TakeWhile(_ => champions.Any()))
            {
                while (true)
                {
                    var damageLeft = 0;
                    // For example, with an attacker of offense 5 and champions of defense 2 and 4,
                    // the first pass assigns 2 to the defense-2 champion. The next pass assigns
                    // the remaining 3 to the defense-4 champion. The third pass finds the attacker
                    // spent and stops.
                    var champion = GetNextTarget(champions, assignments, state, out damageLeft);

                    // Every champion already has lethal damage. A non-Breakthrough attacker puts
                    // all its remaining offense on the fallback champion. A Breakthrough attacker
                    // keeps its remainder for the player step below.
                    if (damageLeft == 0)
                    {
                        var attackerDamage = GetUnassignedDamage(attacker, assignments, state);
                        if (attackerDamage == 0 || attacker.Is(state, "Breakthrough")) break;
                        assignments =
                            assignments.Add(new DamageAssignment
                            {
                                DamageType = attacker.GetDamageType(state),
                                Damage = attackerDamage,
                                SourceId = attacker.Id,
                                TargetId = champion.Id,
                                TargetType = TargetType.Card
                            });
                        break;
                    }
                    else
                    {
                        var attackerDamage = GetUnassignedDamage(attacker, assignments, state);
                        if (attackerDamage > 0)
                        {
                            // The amount given is the smaller of the attacker's remaining offense
                            // and the champion's remaining defense, so no champion gets more than
                            // its defense while capacity is left.
                            if (attackerDamage > damageLeft)
                            {
                                assignments =
                                    assignments.Add(new DamageAssignment
                                    {
                                        DamageType = attacker.GetDamageType(state),
                                        Damage = damageLeft,
                                        SourceId = attacker.Id,
                                        TargetId = champion.Id,
                                        TargetType = TargetType.Card
                                    });
                            }
                            else
                            {
                                assignments =
                                   assignments.Add(new DamageAssignment
                                   {
                                       DamageType = attacker.GetDamageType(state),
                                       Damage = attackerDamage,
                                       SourceId = attacker.Id,
                                       TargetId = champion.Id,
                                       TargetType = TargetType.Card
                                   });
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            // Only offense from Breakthrough-damage attackers beyond the total defense reaches the
            // player, credited to the first such attacker. For example, Breakthrough offense 6
            // against defense 4 sends 2 to the player.
            if (player != null && breakthroughDamage > defense)
            {
                assignments =
                    assignments.Add(new DamageAssignment
                    {
                        Damage = breakthroughDamage - defense,
                        DamageType = DamageType.Breakthrough,
                        SourceId = attackers.First(c => c.GetDamageType(state) == DamageType.Breakthrough).Id,
                        TargetId = player.PlayerId,
                        TargetType = TargetType.Player
                    });
                Auto = true;
                return assignments.ToList();
            }
            return assignments.ToList();
        }

        /// <summary>
        /// Scans champions from lowest defense up and returns the first one with defense not yet
        /// covered. It outputs that remainder in damageLeft. If all are covered, damageLeft is 0
        /// and it returns the last champion in the list, which is the lowest by the combat
        /// evaluator.
        /// </summary>
        private Champion GetNextTarget(List<Champion> targets, ImmutableList<DamageAssignment> assignments, GameState state, out int damageLeft)
        {
            damageLeft = 0;
            foreach (var t in (targets.OrderBy(t => t.Defense(state))))
            {
                damageLeft = GetUnassignedDamage(t, assignments, state);
                if (damageLeft <= 0)
                {
                    damageLeft = 0;
                    continue;
                }
                return t;
            }
            return targets.Last();
        }

        /// <summary>
        /// Works both ways. For a card listed as a source, it returns offense minus damage already
        /// assigned from it. For any other card, it returns defense minus damage already assigned
        /// to it as a card target. A negative result means the card is over-assigned.
        /// </summary>
        private int GetUnassignedDamage(Champion champion, ImmutableList<DamageAssignment> assignments, GameState state)
        {
            var damageAssigned = assignments.Where(a =>
            Sources.Any(s => s.CardId == champion.Id) ? a.SourceId == champion.Id : a.TargetId == champion.Id && a.TargetType == TargetType.Card).Sum(a => a.Damage);
            var damageLeft = (Sources.Any(s => s.CardId == champion.Id) ? champion.Offense(state, true) : champion.Defense(state)) - damageAssigned;
            return damageLeft;
        }
    }
}
