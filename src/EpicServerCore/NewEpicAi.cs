/*
 * Chooses the next move for the player to act, using several heuristics over a GameContext. A
 * caller builds one instance per decision and calls PlayPower, Play, AttackAi and BlockAi in its
 * chosen order. Each goes through TryMove, so the first heuristic that yields a move fixes Move,
 * and later ones don't run their search. Card heuristics rank playable cards by their highest
 * evaluation. Combat heuristics send each side's four lowest-valued prepared champions into an
 * ABLogic search. GetDefaultMove gives a pass or a rule-based effect resolution when nothing else
 * applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EpicServerCore.ABLogic2;
using qualenia.Functional;

namespace EpicServerCore
{
    public class NewEpicAi
    {
        /// <summary>
        /// Input is read once in the constructor, so Input, IsEnded and the input-type checks
        /// reflect that snapshot. The heuristics still read mGameContext.State live each time they
        /// run.
        /// </summary>
        public GameContext mGameContext;
        public GameContextInput mInput;
        /// <summary>
        /// Holds the first move any heuristic produced. It is never cleared, so reusing an instance
        /// for a later decision would keep the old move.
        /// </summary>
        private Option<GameMove> mMove;

        public NewEpicAi(GameContext g)
        {
            mGameContext = g;
            mInput = this.mGameContext.GetInput();
        }

        public GameContextInput Input => mInput;
        public Option<GameMove> Move => mMove;
        public bool IsEnded => mInput.InputType == GameContextInputType.GameEnded;

        /// <summary>
        /// Runs f only while no move is stored. Once Move IsSome, later calls keep it and skip f,
        /// so the order of calls is the priority order between heuristics.
        /// </summary>
        public void TryMove(Func<Option<GameMove>> f)
        {
            mMove = mMove.IsSome ? mMove : f();
        }

        /// <summary>
        /// `as` gives null when the current input is not a card input, and that result is wrapped
        /// with Some() without a type check here.
        /// </summary>
        private Option<GameContextCardInput> GetCardInput()
        {
            return (mInput as GameContextCardInput).Some();
        }

        private Option<GameContextEffectInput> GetEffectInput()
        {
            return (mInput as GameContextEffectInput).Some();
        }

        /// <summary>
        /// Returns the card that can be played or can use powers and has the largest
        /// highest-evaluation weight. The weight must be positive, or zero when the initiative
        /// player's opponent has no gold. Example: weights 3, 0 and -2 with opponent gold 2 give
        /// the weight-3 card. Weights 0 and -2 with opponent gold 0 give the weight-0 card. With
        /// opponent gold 2 nothing qualifies, and FirstOrDefault returns the default Option. Among
        /// equal weights, the stable ordering keeps the earliest card in Actions.
        /// </summary>
        private Option<ActionCard> FindCard(IEnumerable<ActionCard> actionCards)
        {
            return actionCards.Where(
                    c => (c.CanPlay || c.CanUsePowers) && (c.HighestEval.Weight > 0 ||
                                                           (c.HighestEval.Weight >= 0 &&
                                                            mGameContext.State
                                                                .OtherPlayer(mGameContext.State.InitiativePlayer.PlayerId)
                                                                .Gold == 0)))
                .OrderByDescending(actionCard => actionCard.HighestEval.Weight).Select(actionCard => actionCard.Some())
                .FirstOrDefault();
        }

        /// <summary>
        /// Looks only at the single best card from FindCard. If that card's top evaluation is not
        /// UsePower, the lambda returns null rather than trying lower-ranked cards. Otherwise it
        /// uses that card's first listed power.
        /// </summary>
        public void PlayPower()
        {
            TryMove(() =>
                GetCardInput().SelectMany(c => FindCard(c.Actions))
                    .Select<GameMove>(a => a.HighestEval.Type != AiActionType.UsePower
                        ? null
                        : a.Powers.SelectFirst(p => true)
                            .ToOption()
                            .Match(p => new PlayPowerMove(p.Id), () => null)));
        }

        /// <summary>
        /// Acts on the same best card as PlayPower and dispatches on its top evaluation type.
        /// Attack and block evaluations return null here and are left to AttackAi and BlockAi.
        /// </summary>
        public void Play()
        {
            TryMove(() =>
                GetCardInput().SelectMany(c => FindCard(c.Actions)).Select<GameMove>(a =>
                {
                    var eval = a.HighestEval;
                    switch (eval.Type)
                    {
                        case AiActionType.Play:
                            // ChoiceIndex -1 means no choice. Any other value indexes into the
                            // card's ChoiceEffectInfo, so a Play evaluation with a choice requires
                            // a.Effect to be of that type. An unavailable choice declines the move
                            // instead of falling back to another choice.
                            if (eval.ChoiceIndex != -1 && !(a.Effect as ChoiceEffectInfo).Choices[eval.ChoiceIndex].Available)
                            {
                                return null;
                            }

                            // An effect input list is sent only when a choice was evaluated. A
                            // play without a choice sends null.
                            return new PlayCardMove(a.Card.Id,
                                eval.ChoiceIndex != -1 ? new List<EffectInput> {new ChoiceEffectInput(eval.ChoiceIndex)} : null);
                        case AiActionType.UsePower:
                            return a.Powers.SelectFirst(p => true)
                                .ToOption()
                                .Match(p => new PlayPowerMove(p.Id), () => null);
                        case AiActionType.Attack:
                        case AiActionType.Block:
                            return null;
                        default:
                            // Any AiActionType not listed above throws, so a new action type needs
                            // its own case here.
                            throw new ArgumentOutOfRangeException();
                    }
                }));
        }

        /// <summary>
        /// Runs the attack search only when at least one action can attack.
        /// </summary>
        public void AttackAi()
        {
            TryMove(() =>
                GetCardInput().Select<GameMove>(a =>
                {
                    if (!a.Actions.Any(c => c.CanAttack))
                    {
                        return null;
                    }

                    // Candidate attackers are the initiative player's prepared champions with no
                    // available powers. A champion is kept if each of its triggered abilities has
                    // at least one trigger time in the listed set, or if it is Unblockable or
                    // Unbreakable. Cast<Champion> throws if any in-play card of that player is not
                    // a Champion. Each ChampionDef gets two BoardTargetEvaluator scores, the
                    // second computed with winnersHp set.
                    var myChampions = mGameContext.State
                        .GetCards(CardLocation.InPlay, mGameContext.State.InitiativePlayer.PlayerId)
                        .Cast<Champion>().Where(c => c.Position == CardPosition.Prepared &&
                                                     !c.GetAvailablePowers(mGameContext.State).Any() &&
                                                     (!c.Abilities.Any(ab => ab is TriggeredAbility && !(new List<TriggerTime>
                                                     {
                                                         TriggerTime.CardLeavesDiscardPile, TriggerTime.CardRecalled,
                                                         TriggerTime.EntersPlay, TriggerTime.Loyalty,
                                                         TriggerTime.Tribute
                                                     }.Intersect((ab as TriggeredAbility).TriggerTime).Any())) ||
                                                     c.Is(mGameContext.State, "Unblockable") ||
                                                     c.Is(mGameContext.State, "Unbreakable"))).Select(c =>
                            new EpicServerCore.ABLogic2.ChampionDef(c.CardData(mGameContext.State), true,
                                (float) new BoardTargetEvaluator().Evaluate(new EffectTarget(c.Id, TargetType.Card),
                                    mGameContext.State), (float) new BoardTargetEvaluator().Evaluate(new EffectTarget(c.Id,
                                    TargetType.Card),
                                    mGameContext.State, winnersHp: true)));
                    // Defenders are all prepared opposing champions, with no ability filter. The
                    // flag is false here and true for own champions, marking the attacking side.
                    var otherChampions = mGameContext.State
                        .GetCards(CardLocation.InPlay,
                            mGameContext.State.OtherPlayer(mGameContext.State.InitiativePlayer.PlayerId).PlayerId).Cast<Champion>()
                        .Where(c => c.Position == CardPosition.Prepared).Select(c =>
                            new EpicServerCore.ABLogic2.ChampionDef(c.CardData(mGameContext.State), false,
                                (float) new BoardTargetEvaluator().Evaluate(new EffectTarget(c.Id, TargetType.Card),
                                    mGameContext.State), (float) new BoardTargetEvaluator().Evaluate(new EffectTarget(c.Id,
                                    TargetType.Card),
                                    mGameContext.State, winnersHp: true)));
                    // The board lists the attacker's health and champions first. OrderBy is
                    // ascending, so each side keeps its four lowest ChampionValue entries: values
                    // 5, 1, 3, 9, 2 keep 1, 2, 3, 5.
                    var eval = ABLogic.EvalAttack(new ABSetup(), 4,
                        new BoardState(mGameContext.State.InitiativePlayer.Health,
                            mGameContext.State.OtherPlayer(mGameContext.State.InitiativePlayer.PlayerId).Health,
                            champions(myChampions.OrderBy(p => p.ChampionValue).Take(4).ToArray())
                            , champions(otherChampions.OrderBy(p => p.ChampionValue).Take(4).ToArray())));
                    // If the search returns no moves, there is no attack and the lambda returns
                    // null.
                    if (eval.Moves.Count > 0)
                    {
                        // Declares the champion ids chosen by the search and passes along its
                        // EvalValue.
                        return new DeclareAttackersMove(eval.Moves.Select(c => c.Data.Id).ToList(), eval.EvalValue);
                    }

                    return null;
                }));
        }

        /// <summary>
        /// Builds the search's starting lineup: one ChampionState per definition, in the given
        /// order, each at its card's current position.
        /// </summary>
        static System.Collections.Immutable.ImmutableList<EpicServerCore.ABLogic2.ChampionState> champions(
            params EpicServerCore.ABLogic2.ChampionDef[] defs)
        {
            return System.Collections.Immutable.ImmutableList<EpicServerCore.ABLogic2.ChampionState>.Empty.AddRange(
                defs.Select(d => new EpicServerCore.ABLogic2.ChampionState(d, d.Data.Position, 0)));
        }

        /// <summary>
        /// Mirrors AttackAi from the defending side, and runs only when some action can block.
        /// </summary>
        public void BlockAi()
        {
            TryMove(() =>
                GetCardInput().Select<GameMove>(a =>
                {
                    if (!a.Actions.Any(c => c.CanBlock))
                    {
                        return null;
                    }

                    // Own blockers are all prepared champions, flagged false as the defending
                    // side. The query is lazy, so the MustBlock fallback below enumerates it again
                    // and recomputes the evaluator scores against the state at that moment.
                    var myChampions = mGameContext.State.GetCards(CardLocation.InPlay, mGameContext.State.InitiativePlayer.PlayerId)
                        .Cast<Champion>().Where(c => c.Position == CardPosition.Prepared).Select(c =>
                            new EpicServerCore.ABLogic2.ChampionDef(c.CardData(mGameContext.State), false,
                                (float) new BoardTargetEvaluator().Evaluate(new EffectTarget(c.Id, TargetType.Card),
                                    mGameContext.State), (float) new BoardTargetEvaluator().Evaluate(new EffectTarget(c.Id,
                                    TargetType.Card),
                                    mGameContext.State, winnersHp: true)));
                    var otherChampions = mGameContext.State
                        .GetCards(CardLocation.InPlay,
                            mGameContext.State.OtherPlayer(mGameContext.State.InitiativePlayer.PlayerId).PlayerId).Cast<Champion>()
                        .Where(c => c.Position == CardPosition.Prepared).Select(c =>
                            new EpicServerCore.ABLogic2.ChampionDef(c.CardData(mGameContext.State), true,
                                (float) new BoardTargetEvaluator().Evaluate(new EffectTarget(c.Id,
                                    TargetType.Card), mGameContext.State), (float) new BoardTargetEvaluator().Evaluate(new EffectTarget(c.Id,
                                    TargetType.Card),
                                    mGameContext.State, winnersHp: true)));
                    // Attackers are the current player's combatants rather than prepared
                    // champions. They are flagged true, like the opposing board.
                    var attackers = System.Collections.Immutable.ImmutableList.ToImmutableList(mGameContext.State
                        .GetCombatants(mGameContext.State.CurrentPlayerId).Select(c =>
                            new EpicServerCore.ABLogic2.ChampionDef(c.CardData(mGameContext.State), true,
                                (float) new BoardTargetEvaluator().Evaluate(new EffectTarget(c.Id, TargetType.Card),
                                    mGameContext.State), (float) new BoardTargetEvaluator().Evaluate(new EffectTarget(c.Id,
                                    TargetType.Card),
                                    mGameContext.State, winnersHp: true))));
                    // Health and champion lists are swapped relative to AttackAi so the opponent,
                    // who is attacking here, comes first. The same four-lowest-value cut applies
                    // to both sides.
                    var eval = ABLogic.EvalBlock(new ABSetup(), 4,
                        new BoardState(mGameContext.State.OtherPlayer(mGameContext.State.InitiativePlayer.PlayerId).Health,
                            mGameContext.State.InitiativePlayer.Health,
                            champions(otherChampions.OrderBy(p => p.ChampionValue).Take(4).ToArray()),
                            champions(myChampions.OrderBy(p => p.ChampionValue).Take(4).ToArray())), attackers);
                    if (eval.Moves.Count > 0)
                    {
                        return new DeclareBlockersMove(eval.Moves.Select(c => c.Data.Id).ToList(), eval.EvalValue);
                    }

                    // When the search declines to block but the player carries MustBlock, the
                    // lowest-valued prepared champion blocks alone with an evaluation of 0.
                    // First() throws if the player has no prepared champion.
                    if (mGameContext.State.GetPlayerData(mGameContext.State.InitiativePlayer.PlayerId, false).Is("MustBlock"))
                    {
                        var s = myChampions.OrderBy(c => c.ChampionValue).First();
                        return new DeclareBlockersMove(new List<int> {s.Data.Id}, 0);
                    }

                    return null;
                }));
        }


        /// <summary>
        /// Resolves one queued effect by fixed rules, with one branch per effect info type. Any
        /// other type gets a plain ResolveEffectMove.
        /// </summary>
        private GameMove GetDefaultMove(EffectInfo ei)
        {
            switch (ei)
            {
                case ChoiceEffectInfo _:
                {
                    var choiceEffectInfo = ei as ChoiceEffectInfo;
                    var effect = this.mGameContext.State.GetEffectContext(choiceEffectInfo.Id).Effect as
                        TargetedEffect;
                    // Picks the lowest-indexed available choice: availability false, true, true
                    // maps to -1, 1, 2 and gives 1. First throws when no choice is available.
                    return new ResolveChoiceEffectMove(ei.Id,
                        choiceEffectInfo.Choices.Select((c, idx) => c.Available ? idx : -1).First(i => i != -1));
                }

                case TargetedEffectInfo _:
                {
                    var targetedEffectInfo = ei as TargetedEffectInfo;
                    var effect = this.mGameContext.State.GetEffectContext(targetedEffectInfo.Id).Effect as
                        TargetedEffect;
                    // Mulligan takes the first MinTargets targets in listed order, without scoring
                    // them.
                    if (effect is Mulligan)
                    {
                        return new ResolveTargetedEffectMove(ei.Id, targetedEffectInfo.Targets
                            .Take(targetedEffectInfo.MinTargets).ToList());
                    }

                    // With no evaluator type, targets are ranked by the summed values of the
                    // effect's Target evaluations alone, and the top MaxTargets are chosen. The
                    // effect context must hold a TargetedEffect, since TargetEffectType is read
                    // from it directly.
                    if (String.IsNullOrEmpty(effect.TargetEffectType))
                    {
                        return new ResolveTargetedEffectMove(ei.Id, targetedEffectInfo.Targets
                            .OrderByDescending(t => effect.Evals.Where(e => e.Type == AiActionType.Target)
                                .Sum(e => e.Value(t, this.mGameContext.State))).Take(targetedEffectInfo.MaxTargets).ToList());
                    }

                    // With an evaluator type, a damage evaluator is first given the damage to
                    // score. That is the effect's own amount for DealDamageToTargetEffect, a fixed
                    // 3 for Wither, and otherwise whatever Damage the returned instance already
                    // holds.
                    var evaluator = BaseTargetEvaluator.GetInstance(effect.TargetEffectType);
                    if (evaluator is DamageTargetEvaluator)
                    {
                        if (effect is DealDamageToTargetEffect)
                        {
                            (evaluator as DamageTargetEvaluator).Damage =
                                (effect as DealDamageToTargetEffect).Damage;
                        }

                        if (effect is Wither)
                        {
                            (evaluator as DamageTargetEvaluator).Damage = 3;
                        }
                    }

                    // Each target scores its evaluator value plus its Target evaluation sum. The
                    // highest MaxTargets win, and ties keep list order.
                    return new ResolveTargetedEffectMove(ei.Id,
                        targetedEffectInfo.Targets.OrderByDescending(t =>
                            evaluator.Evaluate(t, this.mGameContext.State) + effect.Evals
                                .Where(e => e.Type == AiActionType.Target)
                                .Sum(e => e.Value(t, mGameContext.State))).Take(targetedEffectInfo.MaxTargets)
                            .ToList());
                }

                case AssignDamageEffectInfo _:
                {
                    var assignDamageEffectInfo = ei as AssignDamageEffectInfo;
                    // Only event-driven assignments are computed here. Otherwise the assignments
                    // already offered by the info are sent back unchanged.
                    if (assignDamageEffectInfo.EventEffect)
                    {
                        var context = this.mGameContext.State.GetEffectContext(assignDamageEffectInfo.Id);
                        var effect = context.Effect as AssignDamageEffect;
                        var assignments = new List<DamageAssignment>();
                        // For rain_of_fire, each source sends its own damage to the best target
                        // for that damage amount, so several sources may hit the same target.
                        // First throws if there are no targets.
                        if (assignDamageEffectInfo.SourceStringId == "rain_of_fire")
                        {
                            foreach (var source in assignDamageEffectInfo.Sources)
                            {
                                var evaluator = BaseTargetEvaluator.GetInstance(effect.TargetEffectType);
                                if (evaluator is DamageTargetEvaluator)
                                {
                                    (evaluator as DamageTargetEvaluator).Damage = source.Damage;
                                }

                                var target = assignDamageEffectInfo.Targets
                                    .OrderByDescending(t => evaluator.Evaluate(new EffectTarget(t.Id, t.Type),
                                        this.mGameContext.State)).First();
                                assignments.Add(new DamageAssignment
                                {
                                    Damage = source.Damage, DamageType = DamageType.Normal, SourceId = source.CardId,
                                    TargetId = target.Id, TargetType = target.Type
                                });
                            }
                        }

                        // lightning_storm produces one assignment of 6 damage from the info's
                        // SourceId to the top-scoring target. Any other source id leaves the list
                        // empty.
                        if (assignDamageEffectInfo.SourceStringId == "lightning_storm")
                        {
                            var evaluator = BaseTargetEvaluator.GetInstance(effect.TargetEffectType);
                            if (evaluator is DamageTargetEvaluator)
                            {
                                (evaluator as DamageTargetEvaluator).Damage = 6;
                            }

                            var target = assignDamageEffectInfo.Targets
                                .OrderByDescending(t => evaluator.Evaluate(new EffectTarget(t.Id, t.Type),
                                    this.mGameContext.State)).First();
                            assignments.Add(new DamageAssignment
                            {
                                Damage = 6, DamageType = DamageType.Normal, SourceId = assignDamageEffectInfo.SourceId,
                                TargetId = target.Id, TargetType = target.Type
                            });
                        }

                        return new ResolveAssignDamageEffectMove(ei.Id, assignments);
                    }

                    return new ResolveAssignDamageEffectMove(ei.Id, assignDamageEffectInfo.Assignments);
                }

                default:
                    return new ResolveEffectMove(ei.Id);
            }
        }

        /// <summary>
        /// Fallback when no heuristic set a move. Card input, checked by InputType, passes. Effect
        /// input, checked by runtime type, resolves the front of the effect queue, and First throws
        /// if that queue is empty. Any other input throws InvalidOperationException.
        /// </summary>
        public GameMove GetDefaultMove()
        {
            if (mInput.InputType == GameContextInputType.CardInput)
            {
                return new PassMove();
            }
            
            if (mInput is GameContextEffectInput)
            {
                var input = mInput as GameContextEffectInput;
                return GetDefaultMove(input.EffectQueue.First());
            }

            throw new InvalidOperationException();
        }
    }
}
