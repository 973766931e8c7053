/*
 * Moves up to five cards from the initiative player's deck into the reveal area, taking the last
 * five entries of the deck list. It then queues a high-priority choice to put one revealed
 * champion into play. That choice carries a NextEffect that banishes, with shuffle, everything in
 * the reveal area.
 */
using System;
using System.Linq;

namespace EpicServerCore {
    /// <summary>
    /// • Reveal the top 5 cards of your deck. You may choose a champion card among them
    /// and put it into play. Banish the rest.
    /// </summary>
    [Serializable]
    public class MistGuideHerald : Effect {
        public MistGuideHerald() {
        }

        public MistGuideHerald(Effect src) : base(src) {
        }

        public override GameContext Execute(GameContext gameContext, EffectContext ctx) {
            gameContext.Logger.Log("Executing MistGuideHerald effect {0}", GetType().Name);
            var playerId = gameContext.State.InitiativePlayer.PlayerId;
            // TakeLast returns the whole deck when it holds fewer than five cards, so a three-card
            // deck reveals three.
            gameContext = gameContext.MoveCards(gameContext.State.GetCards(CardLocation.Deck, playerId).TakeLast(5).ToList(), CardLocation.RevealDeck,
                MoveCardReason.RevealDeck);
            // One target at most, chosen among revealed champions only, and CanCancel lets the
            // player decline.
            var effect = new PutIntoPlayEffect {
                TargetSelector = CardRepository.ParseCardsTargetSelector("Initiative.RevealDeck.IsChampion"),
                MinTargets = 1, MaxTargets = 1,
                Text = "Choose a champion card and put it into play",
                IgnorePlayTriggers = false,
                CanCancel = true,
                TargetEffectType = "PutToPlay",
                NextEffect =
                    new SelectorEffect {
                        FinalEffect = new BanishTargetEffect {
                            Shuffle = true,
                            Mass = true
                        },
                        TargetSelector = CardRepository.ParseCardsTargetSelector("Initiative.RevealDeck")
                    }
            };
            // Queued on the High queue for the initiative player rather than run here.
            gameContext = gameContext.AddEffect(effect, ctx.Source, playerId, EffectQueueEnum.High);
            return gameContext;
        }

        public override string Description => "Reveal the top 5 cards of your deck. You may choose a champion card among them and put it into play. Banish the rest.";

        public override Effect Clone() {
            return new MistGuideHerald(this);
        }
    }
}
