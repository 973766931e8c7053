/*
 * Picks the next game move for a scripted card AI. NextMove selects the AI script, stores it in
 * _currentAI, and branches: during trigger resolution it answers the first queued effect,
 * otherwise it runs the script's matching turn phase. A phase first advances its tests, which can
 * end the game once every test of every AI is complete; otherwise the phase's actions are tried in
 * order and the first produced move wins. Effects are first matched against the phase's scripted
 * effects, and generic defaults are used only when none applies. DoPhase and
 * EncounterResolveEffect read _currentAI, so NextMove must run before them, including before a
 * direct ResolveTriggers call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.belvaro;

namespace EpicServerCore
{
    public class EpicAi
    {
        protected QualeniaLog logger = QualeniaLogger.GetLog("AI");

        /// <summary>
        /// Set on every NextMove call and read by the phase and effect lookups that follow it.
        /// </summary>
        private CardScriptAI _currentAI;

        public CardScriptController cardScriptController;

        /// <summary>
        /// Optional callback, invoked once DoTests reports that all tests are complete, just before
        /// the end-game move is returned.
        /// </summary>
        public Action onTestDone;

        public EpicAi(CardScriptController controller)
        {
            cardScriptController = controller;
        }

        public GameMove NextMove(GameContext gameContext)
        {
            // With several scripts the initiative player's PlayerId is used directly as the
            // position in AIs, so the ids must line up with the list order; a single script plays
            // for both sides.
            if (cardScriptController.AIs.Count > 1)
            {
                _currentAI = cardScriptController.AIs[gameContext.State.InitiativePlayer.PlayerId];
            } else
            {
                _currentAI = cardScriptController.AIs[0];
            }
        
            logger.Log("[ScriptedAi] [TakeTurn] " + _currentAI.Name + 
                       " | phase = " + gameContext.State.Phase + 
                       " | gameContext.State.ResolvingTriggers = " + gameContext.State.ResolvingTriggers);

            if (gameContext.State.ResolvingTriggers)
            {
                // The queue is copied and only its first entry is answered; the queue kind is
                // passed only for logging.
                return ResolveTriggers(new List<EffectInfo>(gameContext.State.EffectsQueue), gameContext.State.ResolvingQueue, gameContext);
            }
            else
            {
                return DoPhase(gameContext);
            }
        }

        /// <summary>
        /// Only the first turn phase whose Ids include the current phase name is used, since every
        /// branch inside it returns.
        /// </summary>
        private GameMove DoPhase(GameContext context)
        {
            foreach (var phase in _currentAI.TurnPhases)
            {
                if (phase.Ids.Contains(context.State.Phase.Name))
                {
                    if (DoTests(phase.Tests, context))
                    {
                        logger.Log("TESTING DONE");
                        if (onTestDone != null)
                        {
                            onTestDone();
                        }
                        // The game is ended only when tests exist and every one of them, across
                        // all AIs, has completed.
                        return new EndGameMove(0);
                    }

                    var execResult = ExecutePhaseActions(phase, context);
                    // A null result means no action's conditions held or no action produced a
                    // move, so the AI passes.
                    if (execResult == null)
                    {
                        return new PassMove(PassEnum.Normal);
                    } else
                    {
                        logger.Log("[ScriptedAi] PlayPhase >>> ENCOUNTER LOGIC APPLYED <<<");
                        return execResult;
                    }
                }
            }

            return new PassMove(PassEnum.Normal);
        }

        /// <summary>
        /// Actions with null or empty Conditions always run; otherwise every condition must hold.
        /// The first non-null move is returned, so earlier actions take priority.
        /// </summary>
        private GameMove ExecutePhaseActions(CardScriptTurnPhase phase, GameContext context)
        {
            foreach (var action in phase.Actions)
            {
                logger.Log("[ExecutePhaseActions] " + action.GetType() + " | card " + action.CardName);

                if (action.Conditions != null && action.Conditions.Count > 0)
                {
                    if (!action.Conditions.TrueForAll(c => c.IsMet(null, context.State)))
                    {
                        logger.Log("[ExecutePhaseActions] condition is FALSE");
                        continue;
                    }
                }

                logger.Log("[ExecutePhaseActions] " + action.CardName + " action.MaxQuatity = " + action.MaxQuatity);

                var execResult = action.Execute(context);

                logger.Log("[ExecutePhaseActions] execResult = " + execResult);

                if (execResult != null)
                {
                    return execResult;
                }
            }

            return null;
        }

        /// <summary>
        /// Flattens every assert of every test in every phase of every AI into name and pass pairs;
        /// equal names are kept as separate entries.
        /// </summary>
        public List<KeyValuePair<string, bool>> TestResults
        {
            get
            {
                var testsResults = new List<KeyValuePair<string, bool>>();

                for (int i = 0; i < cardScriptController.AIs.Count; i++)
                {
                    var currentAI = cardScriptController.AIs[i];

                    foreach (var phase in currentAI.TurnPhases)
                    {
                        foreach (var ad in phase.Tests.SelectMany(test => test.Asserts))
                        {
                            testsResults.Add(new KeyValuePair<string, bool>(ad.Name, ad.Passed));
                        }
                    }
                }

                return testsResults;
            }
        }

        /// <summary>
        /// Runs the given phase's unfinished tests once each, then checks completion across all AIs
        /// and phases, not just the tests it ran.
        /// </summary>
        private bool DoTests(List<CardTestData> tests, GameContext context)
        {
            logger.Log("[ScriptedAi] [DoTests] Count = " + tests.Count);

            foreach (var test in tests)
            {
                // Completed tests are skipped, so a test keeps being executed on later moves until
                // it reports Completed.
                if (test.Completed)
                {
                    continue;
                }

                logger.Log("[ScriptedAi] [DoTests] execute test " + test.Description);

                test.Execute(context);

                logger.Log("[ScriptedAi] [DoTests] test '" + test.Description + "' is COMPLETED? >>> " + test.Completed);

                if (test.Completed)
                {
                    // The pass verdict only feeds the log and does not affect the return value.
                    bool passed = true;

                    foreach (var ad in test.Asserts)
                    {
                        if (!ad.Passed)
                        {
                            passed = false;
                        }
                    }

                    logger.Log("[ScriptedAi] [DoTests] test '" + test.Description + "' is PASSED? >>> " + passed);
                }
            }

            int testsCount = 0;
            bool testsCompleted = true;

            for (int i = 0; i < cardScriptController.AIs.Count; i++)
            {
                var currentAI = cardScriptController.AIs[i];

                foreach (var phase in currentAI.TurnPhases)
                {
                    testsCount += phase.Tests.Count();

                    foreach (var test in phase.Tests)
                    {
                        if (!test.Completed)
                        {
                            // Any unfinished test anywhere keeps the game going.
                            return false;
                        }
                    }
                }
            }

            // Without this count check, scripts with no tests at all would end the game
            // immediately.
            if (testsCount > 0)
            {
                logger.Log("[ScriptedAi] [DoTests] testsCompleted = " + testsCompleted);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Throws on a null list, and First throws on an empty one. Scripted encounter logic is
        /// tried before the generic defaults below.
        /// </summary>
        public GameMove ResolveTriggers(List<EffectInfo> effectInfoList, EffectQueueEnum queueEnum, GameContext context)
        {
            if (effectInfoList == null)
            {
                throw new Exception("[ScriptedAi] [ResolveTriggers] Error! effectInfoList is NULL");
            }

            logger.Log("[ScriptedAi] [ResolveTriggers] effectInfoList.Count = " + effectInfoList.Count + " | queueEnum = " + queueEnum );

            var effectInfo = effectInfoList.First();

            var encLogic = EncounterResolveEffect(effectInfo, context);

            if (encLogic != null)
            {
                logger.Log("[ScriptedAi] ResolveTriggers >>> ENCOUNTER LOGIC APPLYED <<<");
                return encLogic;
            }

            if (effectInfo is ChoiceEffectInfo)
            {
                var choiceEffect = effectInfo as ChoiceEffectInfo;

                // Default choice is the first option, index 0.
                return new ResolveChoiceEffectMove(choiceEffect.Id, 0);
            }

            if (effectInfo is TargetedEffectInfo)
            {
                var targetedEffect = effectInfo as TargetedEffectInfo;

                // Default picks the first MinTargets offered targets; e.g. five offered targets
                // with MinTargets 2 yield the first two.
                var targets = targetedEffect.Targets.Take(targetedEffect.MinTargets).ToList();

                return new ResolveTargetedEffectMove(targetedEffect.Id, targets);
            }

            if (effectInfo is AssignDamageEffectInfo)
            {
                var assignDamageEffect = effectInfo as AssignDamageEffectInfo;

                QualeniaLogger.LogWarning("[ResolveAssignDamageEffectMove] effectInfo.StringId = " + effectInfo.StringId);
                QualeniaLogger.LogWarning("[ResolveAssignDamageEffectMove] id = " + assignDamageEffect.Id + " | assignDamageEffectContext.Assignments.Count = " + assignDamageEffect.Assignments.Count);

                // Default resolution submits the assignments already present on the effect
                // unchanged.
                return new ResolveAssignDamageEffectMove(assignDamageEffect.Id, assignDamageEffect.Assignments);
            }

            // Any other effect type is resolved without extra input.
            return new ResolveEffectMove(effectInfo.Id);
        }

        /// <summary>
        /// The first phase matching the current phase name and a handled effect type decides the
        /// result, even when that result is null; later matching phases are not consulted.
        /// </summary>
        private GameMove EncounterResolveEffect(EffectInfo effectInfo, GameContext context)
        {
            foreach (var phase in _currentAI.TurnPhases)
            {
                if (phase.Ids.Contains(context.State.Phase.Name))
                {
                    if (effectInfo is TargetedEffectInfo)
                    {
                        return TryResolveTargetedEffect(phase, effectInfo, context);
                    }

                    if (effectInfo is ChoiceEffectInfo)
                    {
                        return TryResolveChoiceEffect(phase, effectInfo, context);
                    }

                    if (effectInfo is AssignDamageEffectInfo)
                    {
                        return TryResolveAssignDamageEffect(phase, effectInfo, context);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Scripted effects are matched to the pending effect by id, and the first whose conditions
        /// hold and whose selected targets suffice produces the move.
        /// </summary>
        private GameMove TryResolveTargetedEffect(CardScriptTurnPhase phase, EffectInfo effectInfo, GameContext context)
        {
            QualeniaLogger.LogWarning("[ScriptedAi] [TryResolveTargetedEffect] effectInfo.StringId = " + effectInfo.StringId);

            foreach (var effect in phase.Effects)
            {
                if (effectInfo.StringId != effect.Id)
                {
                    continue;
                }

                if (effect.Conditions != null && effect.Conditions.Count > 0)
                {
                    if (!effect.Conditions.TrueForAll(c => c.IsMet(null, context.State)))
                    {
                        continue;
                    }
                }

                var targetedEffect = effectInfo as TargetedEffectInfo;

                var effectTargets = effect.TargetSelector.GetEffectTargets(context.State, null, true, -1);

                if (effectTargets == null || effectTargets.Count == 0)
                {
                    continue;
                }

                // Keeps offered targets, in their offered order, whose Id the script's selector
                // also returns; e.g. offered A, B, C against selected B, C, D leaves B and C.
                var targetsToProcess = targetedEffect.Targets;
                var targets = new List<EffectTarget>();

                foreach (var et in targetsToProcess)
                {
                    if (effectTargets.Any(t => t.Id == et.Id))
                    {
                        targets.Add(et);
                    }
                }

                // Too few usable targets means this scripted effect cannot apply, so the next one
                // is tried.
                if (targets.Count < targetedEffect.MinTargets)
                {
                    continue;
                }

                if (targets.Count > targetedEffect.MaxTargets)
                {
                    // Excess targets are cut from the end; with B, C and MaxTargets 1 only B is
                    // submitted.
                    targets = targets.Take(targetedEffect.MaxTargets).ToList();
                }

                var moveG = new ResolveTargetedEffectMove(targetedEffect.Id, targets);

                return moveG;
            }

            return null;
        }

        /// <summary>
        /// Scripted effect order takes precedence over choice order. The returned index is the
        /// choice's position in Choices; e.g. choices x, y, z matched by effect id y give index 1.
        /// </summary>
        private GameMove TryResolveChoiceEffect(CardScriptTurnPhase phase, EffectInfo effectInfo, GameContext context)
        {
            var choiceEffectInfo = effectInfo as ChoiceEffectInfo;

            foreach (var effect in phase.Effects)
            {
                // Reset per scripted effect, so cnt always equals the current choice's position
                // after the increment.
                var cnt = -1;

                foreach (var choice in choiceEffectInfo.Choices)
                {
                    cnt++;

                    if (choice.StringId != effect.Id)
                    {
                        continue;
                    }

                    // The conditions do not depend on the choice, so for one effect they either
                    // reject every matching choice or accept the first.
                    if (effect.Conditions != null && effect.Conditions.Count > 0)
                    {
                        if (!effect.Conditions.TrueForAll(c => c.IsMet(null, context.State)))
                        {
                            continue;
                        }
                    }

                    return new ResolveChoiceEffectMove(choiceEffectInfo.Id, cnt);
                }
            }

            return null;
        }

        /// <summary>
        /// Like the targeted case, but the damage is distributed onto the effect info itself and
        /// its resulting Assignments are submitted.
        /// </summary>
        private GameMove TryResolveAssignDamageEffect(CardScriptTurnPhase phase, EffectInfo effectInfo, GameContext context)
        {
            QualeniaLogger.LogWarning("[ScriptedAi] [TryResolveAssignDamageEffect] effectInfo.StringId = " + effectInfo.StringId);

            foreach (var effect in phase.Effects)
            {
                if (effectInfo.StringId != effect.Id)
                {
                    continue;
                }

                if (effect.Conditions != null && effect.Conditions.Count > 0)
                {
                    if (!effect.Conditions.TrueForAll(c => c.IsMet(null, context.State)))
                    {
                        continue;
                    }
                }

                var assignDamageEffect = effectInfo as AssignDamageEffectInfo;

                var effectTargets = effect.TargetSelector.GetEffectTargets(context.State, null, true, -1);

                if (effectTargets == null || effectTargets.Count == 0)
                {
                    continue;
                }

                // Mutates the effect info in place by appending assignments and lowering source
                // damage.
                assignDamageEffect = DoAssignDamageEffect(effectTargets, assignDamageEffect);

                QualeniaLogger.LogWarning("[ResolveAssignDamageEffectMove] ENC | effectInfo.StringId = " + effectInfo.StringId);

                return new ResolveAssignDamageEffectMove(assignDamageEffect.Id, assignDamageEffect.Assignments);
            }

            return null;
        }

        /// <summary>
        /// Targets are filled in their listed order, so earlier targets absorb source damage first
        /// and later targets get only what is left.
        /// </summary>
        private AssignDamageEffectInfo DoAssignDamageEffect(List<EffectTarget> targets, AssignDamageEffectInfo assignDamageEffect)
        {
            foreach (var dt in assignDamageEffect.Targets)
            {
                if (IsInTargets(targets, dt))
                {
                    assignDamageEffect = DoAssignDamageEffectToTarget(dt, assignDamageEffect);
                }
            }

            return assignDamageEffect;
        }

        /// <summary>
        /// A target's room is MaxDamage minus damage already assigned to it, and each source with
        /// damage left adds one assignment of min(room, source damage). E.g. MaxDamage 3 with 1
        /// already taken and sources of 2 and 4: the first gives 2 and drops to 0, and the second
        /// is skipped because the room is 0.
        /// </summary>
        private AssignDamageEffectInfo DoAssignDamageEffectToTarget(DamageTarget dt, AssignDamageEffectInfo assignDamageEffect)
        {
            var sourcesToKeep = new List<DamageSource>();
            var takenDamage = GetAlreadyAssignedDamage(dt, assignDamageEffect);
            var assignment = new DamageAssignment();
            assignment.TargetType = dt.Type;
            assignment.TargetId = dt.Id;

            foreach (var ds in assignDamageEffect.Sources)
            {
                var canTake = dt.MaxDamage - takenDamage;

                if (canTake > 0 && ds.Damage > 0)
                {
                    assignment.Damage = Math.Min(canTake, ds.Damage);
                    assignment.DamageType = ds.DamageType;
                    assignment.SourceId = ds.CardId;
                    assignDamageEffect.Assignments.Add(assignment);

                    takenDamage += assignment.Damage;

                    // Lowering the source's remaining damage stops the same points from being
                    // assigned again to later targets.
                    ds.Damage -= assignment.Damage;

                    assignment = new DamageAssignment();
                    assignment.TargetType = dt.Type;
                    assignment.TargetId = dt.Id;
                }

                // Every source is kept, including those reduced to zero.
                sourcesToKeep.Add(ds);
            }

            assignDamageEffect.Sources = sourcesToKeep;

            return assignDamageEffect;
        }

        /// <summary>
        /// Counting existing assignments makes repeated calls respect MaxDamage; both id and type
        /// must match, so equal ids of different types are kept apart.
        /// </summary>
        private int GetAlreadyAssignedDamage(DamageTarget dt, AssignDamageEffectInfo assignDamageEffect)
        {
            int takenDamage = 0;

            foreach (var ass in assignDamageEffect.Assignments)
            {
                if (ass.TargetId == dt.Id && ass.TargetType == dt.Type)
                {
                    takenDamage += ass.Damage;
                }
            }

            return takenDamage;
        }

        /// <summary>
        /// A damage target counts only if the selector returned an entry with the same type and id.
        /// </summary>
        private bool IsInTargets(List<EffectTarget> targets, DamageTarget dt)
        {
            foreach (var byTarget in targets)
            {
                if (byTarget.TargetType == dt.Type && byTarget.Id == dt.Id)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
