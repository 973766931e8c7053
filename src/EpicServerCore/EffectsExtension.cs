/*
 * Drives the effect pipeline of a GameContext, where every call returns a new context that the
 * caller reassigns. AddEffect wraps a raw Effect in the matching EffectContext and gives it a
 * fresh id. ResolveContinuousEffects removes and recomputes continuous buffs and properties and
 * queues Set actions for the affected cards and players. ResolveEffectsQueue ends the game on zero
 * health, or else hands one pending queue of one player to ResolveInternalEffects. That method
 * resolves a single effect, resolves several together, or pauses through SetResolvingTriggers
 * until input arrives.
 */
using System.Collections.Generic;
using System.Linq;
using Qualenia.Core;

namespace EpicServerCore
{
    public static class EffectsExtension
    {
        /// <summary>
        /// The context class follows the effect's runtime type, tested as TargetedEffect, then
        /// ChoiceEffect, then AssignDamageEffect, and the first match wins; any other effect gets a
        /// plain EffectContext. The id comes from NextEffectId before the context is added.
        /// </summary>
        public static GameContext AddEffect(this GameContext gameContext, Effect effect, GameCard source, int playerId, EffectQueueEnum queue = EffectQueueEnum.Normal)
        {
            EffectContext context;
            if (effect is TargetedEffect)
                context = new TargetedEffectContext(playerId, effect as TargetedEffect, source, queue, gameContext.State);
            else
                if (effect is ChoiceEffect)
                context = new ChoiceEffectContext(playerId, effect as ChoiceEffect, source, queue, gameContext.State);
            else
                    if (effect is AssignDamageEffect) context = new AssignDamageEffectContext(playerId, effect as AssignDamageEffect, source, queue, gameContext.State);
            else context = new EffectContext(playerId, effect, source, queue, gameContext.State);
            gameContext = gameContext.WithState(s => s.NextEffectId(out context.Id));
            return gameContext.AddEffect(context);
        }

        #region Continuous
        // At any time that any action occurs (e.g. playing a card, attacking, activating an ability), we first clean up the old continuous effects (removal of the properties, which causes the other set of cards to be updated).
        // Then we recompute the new continuous effects.
        // For example, Wild Savants give all your nature cards +1 attack.
        // If you play a nature monster, you first clean up the existing continuous effects (the nature monster is already in play, so it already gets the +1 attack from any Wild Savants).
        // Then we recompute the new continuous effects.The Wild Savants again add +1 attack to the nature monster.
        public static GameContext ResolveContinuousEffects(this GameContext gameContext)
        {
            // When both flags are false, the context is returned untouched and no Set actions are
            // queued.
            if (!gameContext.State.PlayerContinuousNeedUpdate && !gameContext.State.CardContinuousNeedUpdate) 
                return gameContext;
            // Taken before CleanUpContinuous so that the owners of the removed properties and
            // buffs are still known and their cards can be resent afterwards.
            var oldCardContinuous = gameContext.State.CardProperties.AllProperties(BuffTiming.Continuous).ToList(); //ToList é necessário para copiar os dados
            var oldCardBuffsContinuous = gameContext.State.CardBuffs.AllBuffs(BuffTiming.Continuous).ToList(); //ToList é necessário para copiar os dados

            gameContext = gameContext.CleanUpContinuous();

            // Queues one SetPlayerAction per player, each built from the state of that Aggregate
            // step, so the recorded player data no longer includes continuous properties.
            gameContext = gameContext.State.Players.Select(p => p.PlayerId)
                .Aggregate(gameContext, (current, pid) => current.AddAction(new SetPlayerAction(current.State.GetPlayerData(pid))));

            gameContext = gameContext.AddAction(new SetCardsAction(
                gameContext.GetCardsData(oldCardContinuous.Select(p => p.OwnerId)).ToArray()));

            gameContext = gameContext.AddAction(new SetCardsAction(
                gameContext.GetCardsData(oldCardBuffsContinuous.Select(p => p.OwnerId)).ToArray()));

            // When no continuous source is left, the recompute is skipped, but the flags are still
            // cleared and in-play champions still go through ResolveDamageResults, as on the full
            // path.
            if (!gameContext.State.HasContinuousInGame)
            {
                gameContext = gameContext.WithState(s => s.SetCardContinuousNeedUpdate(false).SetPlayerContinuousNeedUpdate(false));
                return gameContext.ResolveDamageResults(gameContext.State.AllCards.Where(c => c.Location == CardLocation.InPlay).OfType<Champion>().ToList(), false);
            }
                

            // Uses the same test as HasContinuousCardInPlay: in-play cards with at least one
            // ContinuousAbility. The list is materialised once, before any ability activates.
            var cardWithContinuous =
                gameContext.State.AllCards.Where(
                    c => c.Abilities.Any(a => a is ContinuousAbility) && c.Location == CardLocation.InPlay).ToArray();

            foreach (var card in cardWithContinuous)
            {
                foreach (var a in card.Abilities.OfType<ContinuousAbility>())
                {
                    // An ability whose conditions fail, or whose selector finds no targets, is
                    // skipped without calling Activate.
                    if (!a.ConditionsMet(gameContext, card))
                        continue;

                    var effectList = a.TargetSelector.GetEffectTargets(gameContext.State, card);
                    if (effectList.Count == 0)
                        continue;

                    gameContext = a.Activate(gameContext, card);

                    // Only card targets are resent here; players are covered by the
                    // SetPlayerAction pass after the loop.
                    foreach (var t in effectList)
                        if (t.TargetType == TargetType.Card)
                            gameContext = gameContext.AddAction(new SetCardsAction(gameContext.GetCardData(t.Id)));

                }
            }

            gameContext = gameContext.State.Players.Select(p => p.PlayerId)
                .Aggregate(gameContext, (current, pid) => current.AddAction(new SetPlayerAction(current.State.GetPlayerData(pid))));

            gameContext = gameContext.WithState(s => s.SetCardContinuousNeedUpdate(false).SetPlayerContinuousNeedUpdate(false));
            return gameContext.ResolveDamageResults(gameContext.State.AllCards.Where(c => c.Location == CardLocation.InPlay).OfType<Champion>().ToList(), false);

        }

        /// <summary>
        /// Removes continuous card buffs, then continuous card properties, then continuous player
        /// properties, and leaves every other timing in place.
        /// </summary>
        private static GameContext CleanUpContinuous(this GameContext gameContext)
        {
            ////////// Remove player properties
            gameContext = gameContext
                    .RemoveCardBuffs(BuffTiming.Continuous)
                    .RemoveCardProperties(BuffTiming.Continuous)
                    .RemovePlayerProperties(BuffTiming.Continuous);

            return gameContext;
        }

        /// <summary>
        /// Keeps the entries found in only one of the two lists; for example, old {A,B} and new
        /// {B,C} give {A,C}. Except relies on CardData equality and drops duplicates.
        /// </summary>
        private static SetCardsAction CompareCards(List<CardData> oldSet, List<CardData> newSet)
        {
            var final = oldSet.Except(newSet).Concat(newSet.Except(oldSet));
            return new SetCardsAction(final.ToArray());
        }

        #endregion

        /// <summary>
        /// A null inputs argument becomes an empty list. Inputs are consumed from the front by
        /// ResolveInternalEffects and the resolve calls it makes.
        /// </summary>
        public static GameContext ResolveEffectsQueue(this GameContext gameContext, bool allowEffectsWithNoTargets = false, List<EffectInput> inputs = null)
        {
            if (inputs == null) inputs = new List<EffectInput>();

            //check if any player ran out of health
            if (gameContext.State.Players.Any(p => p.Health <= 0))
            {
                //the next player wins if both have the same health
                if (gameContext.State.Players[0].Health == gameContext.State.Players[1].Health)
                {
                    // On a tie, for example both players at 0, s.NextPlayer wins. Only Players[0]
                    // and Players[1] are compared.
                    gameContext = gameContext.WithState(s => s.EndGame(s.NextPlayer.PlayerId, EndGameReason.ZeroHealth));
                }
                else
                {
                    //the one with highest hp wins
                    gameContext = gameContext.WithState(
                        s => s.EndGame(s.Players.Aggregate((p1, p2) => p1.Health > p2.Health ? p1 : p2).PlayerId,
                            EndGameReason.ZeroHealth));
                }
                return gameContext;
            }

            // resolve effects and triggers

            for (var i = 0; i <= 4; i++)
            {
                // The values 0 to 4 are cast to EffectQueueEnum and tried in order, so a lower
                // queue that has pending effects is handled before any higher one, for both
                // players.
                var eqe = (EffectQueueEnum) i;

                var mulligan =
                    gameContext.State.Effects.Any(
                        e => e.PlayerId == gameContext.State.InitiativePlayer.PlayerId && e.Effect is Mulligan);

                // If the initiative player has a pending Mulligan effect, the other player is
                // checked first; otherwise the initiative player goes first.
                var players = mulligan
                    ? new List<GamePlayer>() {gameContext.State.OtherPlayer(gameContext.State.InitiativePlayer.PlayerId), gameContext.State.InitiativePlayer}
                    : new List<GamePlayer>() {gameContext.State.InitiativePlayer, gameContext.State.OtherPlayer(gameContext.State.InitiativePlayer.PlayerId)};

                foreach (var player in players)
                {
                    var effects = gameContext.State.Effects.Where(e => e.PlayerId == player.PlayerId && e.Queue == eqe).ToList();

                    if (!effects.Any())
                        continue;

                    var initPlayer = player;
                    //TRIGGER2's are turned into TRIGGER1's
                    if (eqe == EffectQueueEnum.Trigger2)
                    {
                        foreach (var e in effects)
                        {
                            // Each effect is removed and re-added through WithQueue(Trigger1), so
                            // none of them stays in Trigger2.
                            gameContext = gameContext.RemoveEffect(e).AddEffect(e.WithQueue(EffectQueueEnum.Trigger1));
                        }
                    }
                    // The method returns after a single ResolveInternalEffects call for the first
                    // player with a non-empty queue. Later queues wait for another
                    // ResolveEffectsQueue call, such as the one made when a targeted effect is
                    // dropped.
                    gameContext = gameContext.ResolveInternalEffects(effects.Select(e => e.GetEffectInfo(gameContext.State)).ToList(), eqe, initPlayer.PlayerId,
                        allowEffectsWithNoTargets, inputs);
                    return gameContext;
                }
            }

            //contest the pass when resolving end of round or deal damage
            if (new List<GamePhaseEnum>() { GamePhaseEnum.Deal_Damage_ResolveEffects, GamePhaseEnum.EndPhase_ResolveEffects }.Contains(
                    gameContext.State.Phase.Name))
            {
                // When every queue is empty in these two phases, the resolving-triggers state is
                // reset and the result of Pass is returned.
                gameContext = gameContext.WithState(s => s.SetResolvingTriggers(false, EffectQueueEnum.Normal, -1, null));
                return gameContext.Pass();
            }


            // In any other phase, an empty queue only resets the resolving-triggers state to
            // Normal with player -1.
            gameContext = gameContext.WithState(s => s.SetResolvingTriggers(false, EffectQueueEnum.Normal, -1, null));
            return gameContext;
        }


        /// <summary>
        /// Expects a non-empty queue, since queue[0] is read; ResolveEffectsQueue calls this only
        /// after confirming that its list has entries.
        /// </summary>
        public static GameContext ResolveInternalEffects(this GameContext gameContext, List<EffectInfo> queue, EffectQueueEnum queueEnum, int playerId,
            bool allowEffectsWithNoTargets, List<EffectInput> inputs)
        {
            //the effects with low queue type kinda make the effects stuck
            if (queue.Count > 1 && queueEnum != EffectQueueEnum.Normal && queueEnum != EffectQueueEnum.Trigger2 && queueEnum != EffectQueueEnum.Low)
            {
                // Several effects in any other queue are resolved together when every one is
                // Stackable; otherwise the whole queue is stored for the player through
                // SetResolvingTriggers(true, ...).
                if (queue.All(e => e.Stackable))
                    return new ResolveStackedEffectMove(queue.Select(e => e.Id).ToArray()).Execute(gameContext);

                gameContext = gameContext.WithState(s => s.SetResolvingTriggers(true, queueEnum, playerId, queue));
                return gameContext;
            }

            var effect = queue[0];

            if (effect is ChoiceEffectInfo)
            {
                // Takes one input off the front; if that yields null, the queue is stored and
                // resolution pauses.
                var i = inputs.FirstAndRemove();
                if (i != null)
                {
                    return gameContext.ResolveChoiceEffect(effect.Id, (i as ChoiceEffectInput).ChoiceIndex, false, inputs);
                }
                else
                {
                    gameContext = gameContext.WithState(s => s.SetResolvingTriggers(true, queueEnum, playerId, queue));
                    return gameContext;
                }
            }
            else if (effect is TargetedEffectInfo)
            {
                var tei = effect as TargetedEffectInfo;
                // An effect with no targets and a nonzero MinTargets, or with fewer targets than
                // MinTargets (for example 1 target with MinTargets 2), is removed and queue
                // resolution restarts. If allowEffectsWithNoTargets is set, it goes on to input
                // handling instead.
                if (((!tei.Targets.Any() && tei.MinTargets != 0) || tei.Targets.Count < tei.MinTargets))
                {
                    if (!allowEffectsWithNoTargets)
                        return gameContext.RemoveEffect(effect.Id).ResolveEffectsQueue(allowEffectsWithNoTargets, inputs);
                }
                var i = inputs.FirstAndRemove();

                if (i != null)
                {
                    return gameContext.ResolveTargetedEffect(effect.Id, (i as TargetedEffectInput).Targets, inputs);
                }
                else
                {
                    gameContext = gameContext.WithState(s => s.SetResolvingTriggers(true, queueEnum, playerId, queue));
                    return gameContext;
                }
            }
            else if (effect is AssignDamageEffectInfo)
            {
                var tei = effect as AssignDamageEffectInfo;
                // Auto effects resolve with the assignments already on the effect and pass null
                // for the inputs.
                if (tei.Auto)
                {
                    gameContext = gameContext.ResolveAssignDamageEffect(tei.Id, tei.Assignments, null);
                    return gameContext;
                }
                else
                {
                    // If there is no input, execution falls through to the pause at the end of the
                    // method.
                    var i = inputs.FirstAndRemove();

                    if (i != null)
                    {
                        return gameContext.ResolveAssignDamageEffect(effect.Id, (i as AssignDamageEffectInput).Assignments, inputs);
                    }
                }

            }
            else
            {
                // Any other effect kind resolves at once with the remaining inputs.
                return gameContext.ResolveEffect(effect.Id, inputs);
            }

            gameContext = gameContext.WithState(s => s.SetResolvingTriggers(true, queueEnum, playerId, queue));
            return gameContext;

        }

    }
}
