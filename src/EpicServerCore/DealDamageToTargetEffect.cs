/*
 * Deals a fixed amount of damage to champion cards or to a player. For cards, the damage is
 * attached as a DamageBuff that lasts till end of turn, and Execute then hands the card targets to
 * ResolveDamageResults. For players, health is lowered directly. Each path records a
 * DealDamageAction for the client and a Set action carrying the updated card or player data. When
 * the source has Righteous, each hit also records a righteous restore of the same amount for the
 * source's controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualenia.Xml;

namespace EpicServerCore {
    [Serializable]
    public class DealDamageToTargetEffect : TargetedEffect {
        public DealDamageToTargetEffect() {
        }

        public DealDamageToTargetEffect(DealDamageToTargetEffect src) : base(src) {
            Damage = src.Damage;
            UiEffectId = src.UiEffectId;
        }

        [FromXml(PropertyName = "Damage")]
        public int Damage { get; set; }

        [FromXml(PropertyName = "UiEffectId")]
        public string UiEffectId { get; set; }

        /// <summary>
        /// All targets share one DealDamageAction and one SetCardsAction, which are built after the
        /// loop so the card data includes every buff added. A target listed twice would make
        /// Dictionary.Add throw on the repeated key.
        /// </summary>
        public override GameContext ApplyCardEffect(IEnumerable<GameCard> targets, GameContext context, EffectContext effectCtx) {
            var champions = new List<GameCard>();
            var targetActions = new Dictionary<EffectTarget, int>();
            var logs = new List<DamageLogData>();
            foreach (var target in targets) {
                context.Logger.Log("Dealing {0} to {1}", Damage, target.Name);
                // Checked once per target, so a Righteous source hitting three champions for 2
                // records three restores of 2 each.
                if (effectCtx.Source.Is(context.State, "Righteous")) {
                    context = AddRighteousDamage(context, effectCtx);
                }
                context = context.AddCardBuff(new DamageBuff(Damage, target.Id, effectCtx.Source, BuffTiming.TillEndOfTurn));
                targetActions.Add(new EffectTarget(target.Id, TargetType.Card), Damage);
                // The logged health is read from the state after this target's buff has been
                // added.
                logs.Add(new DamageLogData(effectCtx.Source.Name, effectCtx.Source.StringId,
                    target.Name, target.StringId, (target as Champion).Health(context.State), Damage));

                champions.Add(target);

            }
            context = context.AddAction(new DealDamageAction(targetActions, logs, UiEffectId));
            return context.AddAction(new SetCardsAction(champions.Select(c => c.CardData(context.State)).ToArray()));
        }

        public override GameContext ApplyPlayerEffect(GamePlayer target, GameContext context, EffectContext effectCtx) {
            context.Logger.Log("Dealing {0} to {1}", Damage, target.Name);
            if (effectCtx.Source.Is(context.State, "Righteous")) {
                context = AddRighteousDamage(context, effectCtx);
            }
            // The player is changed as a value and only enters the game state through WithPlayer
            // below. The log therefore reports the lowered health.
            target = target.AddHealth(-Damage);

            var logs = new List<DamageLogData> {
                new DamageLogData(effectCtx.Source.Name, effectCtx.Source.StringId, target.Name, null, 
                    target.Health, Damage)
            };
            context = context.AddAction(new DealDamageAction(new Dictionary<EffectTarget, int> {
                {
                    new EffectTarget(target), Damage
                }
            }, logs, UiEffectId));
            context = context.WithState(((s) => {
                return s.WithPlayer(target);
            }));
            return context.AddAction(new SetPlayerAction(context.State.GetPlayerData(target.PlayerId, false)));
        }

        /// <summary>
        /// Finds the source's controller and records a righteous restore equal to Damage for that
        /// player. It then writes back the player object as it was read before the restore was
        /// recorded.
        /// </summary>
        private GameContext AddRighteousDamage(GameContext context, EffectContext effect) {
            GamePlayer owner = context.State.GetPlayer(effect.Source.ControllerId(context.State));
            context = context.WithState((s) => {
                return s.AddRighteousRestore(new HealLogData {
                    PlayerId = owner.PlayerId,
                    Heal = Damage,
                    SourceName = effect.Source.Name,
                    SourceStringId = effect.Source.StringId,
                    TargetName = owner.Name
                });
            });
            return context.WithState((s) => {
                return s.WithPlayer(owner);
            });
        }
        
        /// <summary>
        /// Runs the base flow first. It then passes only the card targets, looked up as Champion in
        /// the updated state, to ResolveDamageResults.
        /// </summary>
        public override GameContext Execute(GameContext gameContext, EffectContext ctx) {
            gameContext = base.Execute(gameContext, ctx);
            var effectCtx = ctx as TargetedEffectContext;
            var targets = effectCtx.Targets;
            var champions = targets.Where(t => t.TargetType == TargetType.Card).Select(c => gameContext.State.GetCard<Champion>(c.Id));
            return gameContext.ResolveDamageResults(champions.ToList(), false);
            
        }

        /// <summary>
        /// Text set on the effect replaces the generated wording.
        /// </summary>
        public override string Description => (string.IsNullOrEmpty(Text)) ? $"Deal {Damage} Damage" : Text;

        public override Effect Clone() {
            return new DealDamageToTargetEffect(this);
        }
    }
}
