/*
 * Wraps a card id and its game context so that scripts can read one card's stats, AI values and
 * ability flags. Nothing is cached: each property looks the card up again, either as CardData or
 * as the live GameCard in the game state. The value, board and playability checks hand work to the
 * card's evaluations, a board evaluator and the current phase.
 */
using System;
using System.Linq;
using System.Reflection;

namespace EpicServerCore
{
    [Obfuscation(Exclude=true,ApplyToMembers= false)]
    public class ScriptCard
    {
        public int cardId;

        public GameContext scriptGame;

        /// <summary>
        /// The id is not checked here, so any lookup for it happens only when a property is read.
        /// </summary>
        public ScriptCard(GameContext g, int cid)
        {
            scriptGame = g;
            cardId = cid;
        }

        /// <summary>
        /// Fetched anew on each access, so a property such as CanAttack calls GetCardData several
        /// times per read.
        /// </summary>
        public CardData CardData
        {
            get
            {
                return scriptGame.GetCardData(cardId);
            }
        }

        public int ControllerId
        {
            get
            {
                return CardData.ControllerId;
            }
        }

        public float PlayValue
        {
            get
            {
                GameCard gameCard = scriptGame.State.GetCard<GameCard>(cardId);
                // Cards with no Play evaluation return 0 without reaching the selection below.
                if (gameCard.Evals.Any((CardEval e) => {
                        return e.Type == AiActionType.Play;
                }))
                {
                    // Picks the Play evaluation whose Value scores highest with this card as the
                    // target, then returns that evaluation's Weight rather than its score. For
                    // example, scores 3 and 7 with weights 0.5 and 0.2 give 0.2.
                    float weight = (from e in gameCard.Evals
                        where e.Type == AiActionType.Play
                        select e).MaxBy<CardEval,int>((CardEval e) => {
                        return e.Value(new EffectTarget(gameCard.Id, TargetType.Card), scriptGame.State);
                    }).Weight;
                    return weight;
                }
                return 0f;
            }
        }

        public float BoardValue
        {
            get
            {
                // A new evaluator is built on every read, and the card is passed as a Card target
                // with the flag false.
                BoardTargetEvaluator boardTargetEvaluator = new BoardTargetEvaluator();
                return boardTargetEvaluator.Evaluate(new EffectTarget(cardId, TargetType.Card), scriptGame.State, false);
            }
        }

        public string Position
        {
            get
            {
                // Returns the name of the position value, such as Prepared.
                return CardData.Position.ToString();
            }
        }

        public bool BuffedThisTurn
        {
            get
            {
                GameCard gameCard = scriptGame.State.GetCard<GameCard>(cardId);
                // True when any buff on this card has a SourceStringId that matches some card now
                // in a discard pile; no turn is compared.
                return scriptGame.State.CardBuffs.AllBuffs(cardId).Any((BuffBase b) => {
                    return scriptGame.State.GetCards((GameCard c) => {
                        return c.Location == CardLocation.Discard && c.StringId == b.SourceStringId;
                    }).Any();
                });
            }
        }

        public string Name
        {
            get
            {
                return CardData.Name;
            }
        }

        public bool IsChampion
        {
            get
            {
                // A type test on the live card object, not a check of CardData.
                return scriptGame.State.GetCard<GameCard>(cardId) is Champion;
            }
        }

        public bool HasLoyalty
        {
            get
            {
                return scriptGame.State.GetCard<GameCard>(cardId).Abilities.OfType<TriggeredAbility>()
                    .Any((TriggeredAbility a) => {
                        return a.TriggerTime.Contains(TriggerTime.Loyalty);
                    });
            }
        }

        public bool CostGold
        {
            get
            {
                // Only a gold cost of exactly 1 counts, so a cost of 2 or 0 gives false.
                return scriptGame.State.GetCard<GameCard>(cardId).GoldCost == 1;
            }
        }

        public bool HasTribute
        {
            get
            {
                return scriptGame.State.GetCard<GameCard>(cardId).Abilities.OfType<TriggeredAbility>()
                    .Any((TriggeredAbility a) => {
                        return a.TriggerTime.Contains(TriggerTime.Tribute);
                    });
            }
        }

        public bool HasDiscardPower
        {
            get
            {
                // True if either a triggered ability or a power is marked active only in the
                // discard pile.
                return scriptGame.State.GetCard<GameCard>(cardId).Abilities.OfType<TriggeredAbility>()
                    .Any((TriggeredAbility a) => {
                        return a.ActiveInDiscardOnly;
                    }) || scriptGame.State.GetCard<GameCard>(cardId).Powers.Any((Power p) => {
                    return p.ActiveInDiscardOnly;
                });
            }
        }

        public string StringId
        {
            get
            {
                return CardData.StringId;
            }
        }

        public bool HasProperty(string prop)
        {
            return CardData.Properties.Contains(prop);
        }

        public bool NotHasProperty(string prop)
        {
            // The negation of HasProperty, for scripts that need the opposite test.
            return !CardData.Properties.Contains(prop);
        }

        public int Offense
        {
            get
            {
                return CardData.Offense;
            }
        }

        public int Defense
        {
            get
            {
                return CardData.Defense;
            }
        }

        public int Damage
        {
            get
            {
                return CardData.Damage;
            }
        }

        public bool CanAttack
        {
            get
            {
                // Prepared and Deploying without Blitz gives false, Prepared and Deploying with
                // Blitz gives true, and any other position gives false.
                return CardData.Position == CardPosition.Prepared && (!CardData.Is("Deploying") || CardData.Is("Blitz"));
            }
        }

        public bool CanPlay
        {
            get
            {
                // The current phase decides, given the live card, the state and two false flags.
                return scriptGame.State.Phase.CanPlay(scriptGame.State.GetCard<GameCard>(cardId), scriptGame.State, false, false);
            }
        }

        public int Counters
        {
            get
            {
                // Counts the entries in Counters, so a repeated entry adds one each time.
                return CardData.Counters.Count<string>();
            }
        }
    }
}
