/*
 * Rewrites its TargetSelector so that player references point at the player chosen as a target. It
 * then resolves new targets from the rewritten selector and hands them to a clone of FinalEffect.
 * A clone with Normal timing runs at once. Any other timing is queued as a delayed end-of-turn
 * trigger or effect, with a fresh effect id. The working selector is kept in
 * temporaryTargetSelector and rebuilt at the start of each Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualenia.Xml;

namespace EpicServerCore
{
    [Serializable]
    public class PlayerDrivenEffect : TargetedEffect
    {
        public PlayerDrivenEffect()
        {
        }

        public PlayerDrivenEffect(PlayerDrivenEffect src) : base(src)
        {
            // Clones FinalEffect so copies do not share one instance; the source must have
            // FinalEffect set.
            FinalEffect = (TargetedEffect)src.FinalEffect.Clone();
            UseTargetForQueue = src.UseTargetForQueue;
            IncludePlayer = src.IncludePlayer;
            temporaryTargetSelector = src.temporaryTargetSelector == null ? null : new TargetSelector(src.temporaryTargetSelector);
        }

        /// <summary>
        /// Has no FromXml attribute, so it is not filled by the XML loader.
        /// </summary>
        public TargetedEffect FinalEffect { get; set; }

        /// <summary>
        /// When true, a delayed effect is queued for the targeted player instead of the source's
        /// owner.
        /// </summary>
        [FromXml(PropertyName = "UseTargetForQueue")]
        public bool UseTargetForQueue = false;

        /// <summary>
        /// When true, the rewritten selector targets the matched player as well as cards. When
        /// false, its player targets are cleared.
        /// </summary>
        [FromXml(PropertyName = "IncludePlayer")]
        public bool IncludePlayer = false;

        /// <summary>
        /// This is instance state, overwritten on each Execute, and the copy constructor copies it.
        /// </summary>
        private TargetSelector temporaryTargetSelector;

        public override GameContext Execute(GameContext gameContext, EffectContext ctx)
        {
            gameContext.Logger.Log("Executing player-driven effect {0}", GetType().Name);
            // The context must be a TargetedEffectContext; the cast through as gives null for any
            // other type.
            TargetedEffectContext tgt = ctx as TargetedEffectContext;

            // Works on a copy, so the rewrites below leave the configured TargetSelector
            // unchanged.
            temporaryTargetSelector = new TargetSelector(TargetSelector);

            // The first player target is taken as the chosen player; Execute calls First on it, so
            // at least one is required.
            IEnumerable<EffectTarget> playerTarget = tgt.Targets.Where(t => t.TargetType == TargetType.Player);
            // Stays Current when no player reference in any location resolves to the chosen
            // player.
            TargetSelectorPlayerEnum tsf = TargetSelectorPlayerEnum.Current;

            // Each player reference of each location is resolved relative to the source. A match
            // narrows that location to just that reference. Example: the chosen player is the
            // opponent and a location lists Current and Next. Next resolves to the opponent, so
            // tsf becomes Next and the location is replaced by one listing only Next.
            foreach (TargetSelectorLoc loc in temporaryTargetSelector.Locs)
            {
                foreach (TargetSelectorPlayer tplayer in temporaryTargetSelector.TargetPlayers)
                {
                    foreach (TargetSelectorPlayerEnum player in tplayer.Player)
                    {
                        if (GameState_TargetSelectorPlayer.GetPlayer(gameContext.State, player, tgt.Source).PlayerId == gameContext.State.GetPlayer(playerTarget.First().Id).PlayerId)
                        {
                            tsf = player;

                            TargetSelectorLoc newLoc = loc.SetPlayers(new[] { tsf });
                            // The location is replaced by removing the old one and adding the
                            // narrowed one.
                            temporaryTargetSelector = temporaryTargetSelector.RemoveLocation(loc);
                            temporaryTargetSelector = temporaryTargetSelector.AddLocation(newLoc);
                        }
                    }
                }
            }
            // Replaces all player targets with either the single matched reference or none,
            // depending on IncludePlayer.
            temporaryTargetSelector = temporaryTargetSelector.SetPlayers(IncludePlayer ? new[] { new TargetSelectorPlayer { Player = new[] { tsf }, PlayerFilters = new TargetPlayerFilter[0] } } : new TargetSelectorPlayer[0]);

            // Each run gets its own clone, so setting its TargetSelector below never alters the
            // FinalEffect template.
            tgt.Effect = (TargetedEffect)FinalEffect.Clone();
            // These targets replace the player target that was originally chosen.
            tgt.Targets = temporaryTargetSelector.GetEffectTargets(gameContext.State, tgt.Source, true, ctx.PlayerId);

            if (tgt.Effect.Time != DelayedEffectTime.Normal)
            {
                // EndOfTurnTrigger goes to the delayed trigger queue. Every other non-Normal
                // timing goes to the delayed effect queue.
                EffectQueueEnum queue = tgt.Effect.Time == DelayedEffectTime.EndOfTurnTrigger ? EffectQueueEnum.DelayedEndOfTurnTrigger : EffectQueueEnum.DelayedEndOfTurnEffect;
                int queuePlayerId = UseTargetForQueue ? playerTarget.First().Id : tgt.Source.OwnerId;
                int effectId = 0;
                // The new id comes from the state's counter, and the updated state is kept in the
                // context.
                gameContext = gameContext.WithState(s => s.NextEffectId(out effectId));
                // The queued clone carries its own copy of the rewritten selector. The targets
                // list is also copied element by element.
                tgt.Effect.TargetSelector = new TargetSelector(temporaryTargetSelector);
                TargetedEffectContext effect = new TargetedEffectContext(queuePlayerId, tgt.Effect, tgt.Source, queue, gameContext.State)
                {
                    Id = effectId,
                    Targets = tgt.Targets.Select(t => new EffectTarget(t)).ToList()
                };

                gameContext = gameContext.AddEffect(effect);

                return gameContext;
            }
            else
            {
                // With Normal timing the clone runs at once, on the same context object, which now
                // holds the clone and the rewritten targets.
                return tgt.Effect.Execute(gameContext, tgt);
            }
        }

        public override Effect Clone()
        {
            return new PlayerDrivenEffect(this);
        }
    }
}
