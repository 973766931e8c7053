/*
 * Defines the scripted AI actions that each turn a GameContext into one GameMove, or into null
 * when there is no move. CardScriptAction.Init fills the shared settings from an XML element using
 * the repository held by CardScriptController, and GetInstance picks the subclass by element name.
 * Each Execute looks for candidate action cards by card name first, then by TargetSelector. It
 * filters them by what they can do and narrows them by mode or quantity before building the move.
 * DeclareAttackers and DeclareBlockers can also fall back to every action card in the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Qualenia.Object;
using Qualenia.Xml;

namespace EpicServerCore
{
    /// <summary>
    /// Chooses which cards attack. Mode "largest" picks just enough attackers to reach the defense
    /// of the opponent's strongest prepared card; any other mode takes at most MaxAttackers.
    /// </summary>
    public class DeclareAttackers : CardScriptAction
    {

        [FromXml(PropertyName = "MaxAttackers")]
        public int MaxAttackers { get; set; }

        [FromXml(PropertyName = "Mode")]
        public string Mode { get; set; }

        public DeclareAttackers()
        {
            MaxAttackers = 1;
            Mode = "simple";
        }

        public override GameMove Execute(GameContext gameContext)
        {
            // MaxQuatity can only raise the limit, and the raised value stays on this instance for
            // later calls.
            if (MaxQuatity > MaxAttackers)
            {
                MaxAttackers = MaxQuatity;
            }

            com.belvaro.QualeniaLogger.Log("[DeclareAttackers] Mode = " + Mode);

            List<ActionCard> cardTargets = null;

            if (!String.IsNullOrEmpty(CardName))
            {
                cardTargets = GetActionCardsByName(CardName, gameContext);
                this.logger.Log(cardTargets.ToPrettyJson());
            }
            
            
            // The selector is tried only when the name gave nothing; after that, every action card
            // in the context is used.
            if (cardTargets == null || cardTargets.Count == 0)
            {
                if (TargetSelector != null)
                {
                    List<GameCard> gameCards = TargetSelector.GetCardTargets(gameContext.State).ToList();

                    this.logger.Log(gameCards.ToPrettyJson());

                    if (gameCards != null && gameCards.Count > 0)
                    {
                        cardTargets = GetActionCardsByGameCards(gameCards, gameContext);
                    }
                }
            }

            if (cardTargets == null || cardTargets.Count == 0)
            {
                // If GetActionCards returns something other than a List<ActionCard>, the cast
                // gives null and the next check returns no move.
                cardTargets = gameContext.GetActionCards() as List<ActionCard>;
            }

            if (cardTargets == null || cardTargets.Count == 0)
            {
                return null;
            }

            List<int> cardIds = new List<int>();

            foreach (ActionCard cardTarget in cardTargets)
            {
                if (cardTarget.CanAttack)
                {
                    cardIds.Add(cardTarget.Card.Id);
                }
            }

            if (cardIds == null || cardIds.Count == 0)
            {
                return null;
            }

            // Mode is compared without regard to case. Largest mode ignores MaxAttackers.
            if (Mode.ToLowerInvariant() == "largest")
            {
                cardIds = GetCardsForLargestBlocker(cardIds, gameContext);

                if (cardIds == null || cardIds.Count == 0)
                {
                    return null;
                }
            }
            else if (MaxAttackers > 0 && MaxAttackers < cardIds.Count)
            {
                cardIds = cardIds.Take(MaxAttackers).ToList();
            }

            return new DeclareAttackersMove(cardIds, false);
        }

        /// <summary>
        /// Takes attackers in list order until their summed offense reaches the defense of the
        /// opponent's prepared in-play card with the highest defense. Returns null if all of them
        /// together fall short. Example: blocker defense 5 and offenses 2, 2, 3 give running sums
        /// 2, 4, 7, so all three attack; offenses 6 and 1 send only the first.
        /// </summary>
        private List<int> GetCardsForLargestBlocker(List<int> cardsIds, GameContext gameContext)
        {
            List<int> result = new List<int>();

            TargetSelector blockerSelector =
                CardRepository.ParseCardsTargetSelector("Opponent.InPlay.Position(Position:Prepared).OrderBy(Defense:desc).Take(1)");

            // Cast<Champion> throws if the selector returns a card of another type.
            List<Champion> blockers = blockerSelector.GetCardTargets(gameContext.State).Cast<Champion>().ToList();
            if (blockers == null || blockers.Count == 0)
            {
                // no blockers - make an attack
                result.Add(cardsIds[0]);
                return result;
            }
            Champion blocker = blockers[0];

            int blockerHealth = blocker.Defense(gameContext.State);

            int totalOffence = 0;

            for (int i = 0; i < cardsIds.Count; i++)
            {
                result.Add(cardsIds[i]);

                Champion attacker = gameContext.State.GetCard<Champion>(cardsIds[i]);

                totalOffence += attacker.Offense(gameContext.State);

                if (totalOffence >= blockerHealth)
                    break;

                
            }

            if (totalOffence < blockerHealth)
                return null;

            return result;
        }
    }

    /// <summary>
    /// Chooses which cards block. Mode "largest" adds blockers until their offense covers the total
    /// defense of the breakable attackers. "preventdeath" adds blockers until their defense covers
    /// the offense of Breakthrough attackers. Other modes take at most MaxBlockers.
    /// </summary>
    public class DeclareBlockers : CardScriptAction
    {

        [FromXml(PropertyName = "MaxBlockers")]
        public int MaxBlockers { get; set; }

        [FromXml(PropertyName = "Mode")]
        public string Mode { get; set; }

        public DeclareBlockers()
        {
            MaxBlockers = 1;
            Mode = "simple";
        }

        public override GameMove Execute(GameContext gameContext)
        {
            // Uses the same raise-only rule as DeclareAttackers, and the new limit also stays on
            // the instance.
            if (MaxQuatity > MaxBlockers)
                MaxBlockers = MaxQuatity;

            List<ActionCard> cardTargets = null;

            if (!String.IsNullOrEmpty(CardName))
            {
                cardTargets = GetActionCardsByName(CardName, gameContext);
                this.logger.Log(cardTargets.ToPrettyJson());
            }
            
            // Uses the same fallback chain as DeclareAttackers: name first, then selector, then
            // every action card.
            if (cardTargets == null || cardTargets.Count == 0)
            {
                if (TargetSelector != null)
                {
                    List<GameCard> gameCards = TargetSelector.GetCardTargets(gameContext.State).ToList();
                    this.logger.Log(gameCards.ToPrettyJson());
                    if (gameCards != null && gameCards.Count > 0)
                    {
                        cardTargets = GetActionCardsByGameCards(gameCards, gameContext);
                    }
                }
            }

            if (cardTargets == null || cardTargets.Count == 0)
            {
                cardTargets = gameContext.GetActionCards() as List<ActionCard>;
            }

            if (cardTargets == null || cardTargets.Count == 0)
            {
                return null;
            }

            List<int> cardIds = new List<int>();

            foreach (ActionCard cardTarget in cardTargets)
            {
                if (cardTarget.CanBlock)
                {
                    cardIds.Add(cardTarget.Card.Id);
                }
            }

            if(cardIds == null || cardIds.Count == 0)
            {
                return null;
            }

            // The two special modes ignore MaxBlockers and return no move when their totals cannot
            // be reached.
            if(Mode.ToLowerInvariant() == "largest")
            {
                cardIds = GetCardsToKillAttackers(cardIds, gameContext);
                
                if (cardIds == null || cardIds.Count == 0)
                {
                    return null;
                }
            }
            else if (Mode.ToLowerInvariant() == "preventdeath")
            {
                cardIds = GetCardsPreventDeath(cardIds, gameContext);

                if (cardIds == null || cardIds.Count == 0)
                {
                    return null;
                }
            }
            else if (MaxBlockers > 0 && MaxBlockers < cardIds.Count)
            {
                cardIds = cardIds.Take(MaxBlockers).ToList();
            }

            return new DeclareBlockersMove(cardIds);
        }

        /// <summary>
        /// Sums the defense of every opponent card that is attacking and not Unbreakable, then adds
        /// blockers in order until their total offense reaches that sum. Example: attackers with
        /// defense 3 and 4 need 7; blockers with offense 5 and 3 reach 8 on the second, so both are
        /// used. Returns null when there are no such attackers or the offense never gets there.
        /// </summary>
        private List<int> GetCardsToKillAttackers(List<int> cardsIds, GameContext gameContext)
        {
            List<int> result = new List<int>();

            TargetSelector attackerSelector = CardRepository.ParseCardsTargetSelector("Opponent.InPlay.Is(Property:Attacker)+NotIs(Property:Unbreakable)");

            List<GameCard> attackers = attackerSelector.GetCardTargets(gameContext.State).ToList();
            if (attackers == null || attackers.Count == 0)
            {
                com.belvaro.QualeniaLogger.LogWarning("[GetCardsToKillAttackers] no attackers in block phase");
                // no attackers - no blocks are needed
                return null;
            }

            int totalHealth = 0;

            // The Champion loop variable casts each card, so an attacker of another type throws
            // InvalidCastException.
            foreach (Champion attacker in attackers)
            {
                totalHealth += attacker.Defense(gameContext.State);
            }

            int totalOffense = 0;

            for (int i = 0; i < cardsIds.Count; i++)
            {
                result.Add(cardsIds[i]);

                Champion blocker = gameContext.State.GetCard<Champion>(cardsIds[i]);

                totalOffense += blocker.Offense(gameContext.State);

                if (totalOffense >= totalHealth)
                    break;

                
            }

            if (totalOffense < totalHealth)
                return null;

            return result;
        }

        /// <summary>
        /// Adds blockers in order until their summed defense reaches the summed offense of
        /// attacking Breakthrough cards. Returns null if all the blockers together fall short, and
        /// returns only the first blocker when there are no such attackers. Example: a Breakthrough
        /// offense of 6 with blocker defenses 4 and 3 gives 4, then 7, so both block.
        /// </summary>
        private List<int> GetCardsPreventDeath(List<int> cardsIds, GameContext gameContext)
        {
            List<int> result = new List<int>();

            TargetSelector attackerSelector = CardRepository.ParseCardsTargetSelector("Opponent.InPlay.Is(Property:Attacker)+Is(Property:Breakthrough)");

            List<GameCard> attackers = attackerSelector.GetCardTargets(gameContext.State).ToList();
            if (attackers == null || attackers.Count == 0)
            {
                result.Add(cardsIds[0]);
                return result;
            }

            int totalOffence = 0;

            foreach (Champion attacker in attackers)
            {
                if (attacker.Is(gameContext.State, "Breakthrough"))
                {
                    totalOffence += attacker.Offense(gameContext.State);
                }
            }

            int totalDefence = 0;

            for (int i = 0; i < cardsIds.Count; i++)
            {
                result.Add(cardsIds[i]);
                Champion defender = gameContext.State.GetCard<Champion>(cardsIds[i]);
                totalDefence += defender.Defense(gameContext.State);

                if (totalDefence >= totalOffence)
                    break;
            }

            if (totalDefence < totalOffence)
                return null;

            return result;
        }
    }

    /// <summary>
    /// Plays one playable card chosen from those matching CardName or, failing that,
    /// TargetSelector. Unlike the declare actions, it never falls back to all action cards.
    /// </summary>
    public class PlayCard : CardScriptAction
    {
        public PlayCard()
        {
        }

        public override GameMove Execute(GameContext gameContext)
        {
            //check by name
            
            List<ActionCard> cardTargets = GetActionCardsByName(CardName, gameContext);

            // If neither a name match nor a selector applies, cardTargets may still be null, and
            // that case ends in a null move below.
            if (cardTargets == null || cardTargets.Count == 0)
            {
                //check by target
                if (TargetSelector != null)
                {
                    List<GameCard> gameCards = TargetSelector.GetCardTargets(gameContext.State).ToList();

                    // An empty selector result ends the action at once.
                    if (gameCards == null || gameCards.Count == 0)
                    {
                        return null;
                    }

                    cardTargets = GetActionCardsByGameCards(gameCards, gameContext);
                }
            }

            // An unmatched name with no selector leaves an empty list rather than null; the
            // playable check below then returns no move.
            if (cardTargets == null)
            {
                return null;
            }

            //eliminate not playable targetd
            List<int> playableTargets = new List<int>();

            foreach (ActionCard cardTarget in cardTargets)
            {
                if (cardTarget.CanPlay)
                {
                    playableTargets.Add(cardTarget.Card.Id);
                }
            }

            if (playableTargets == null || playableTargets.Count == 0)
            {
                return null;
            }

            // Ordering by a fresh number from the game state's random source and taking the last
            // item picks one playable card at random, using one draw per candidate.
            int cardToPlayId = playableTargets.OrderBy(item => gameContext.State.Random.NextInt())
                .Last();

            return new PlayCardMove(cardToPlayId);
        }
    }

    /// <summary>
    /// Uses a power whose StringId equals this action's Id, searched on cards that can use powers
    /// among those matched by name or selector.
    /// </summary>
    public class PlayPower : CardScriptAction
    {
        public PlayPower()
        {
        }

        public override GameMove Execute(GameContext gameContext)
        {
            //check by name
            List<ActionCard> cardTargets = GetActionCardsByName(CardName, gameContext);

            if (cardTargets == null || cardTargets.Count == 0)
            {
                //check by target
                if (TargetSelector != null)
                {
                    List<GameCard> gameCards = TargetSelector.GetCardTargets(gameContext.State).ToList();

                    if (gameCards == null || gameCards.Count == 0)
                    {
                        return null;
                    }

                    cardTargets = GetActionCardsByGameCards(gameCards, gameContext);
                }
            }

            if (cardTargets == null)
            {
                return null;
            }

            int powerId = -1;

            // Every matching power is scanned, so when several cards or powers match, the last one
            // found wins.
            foreach (ActionCard cardTarget in cardTargets)
            {
                if (cardTarget.CanUsePowers
                    && cardTarget.Powers != null
                    && cardTarget.Powers.Count > 0)
                {
                    foreach (PowerData p in cardTarget.Powers)
                    {
                        //found power
                        if (p.StringId == Id)
                        {
                            powerId = p.Id;
                        } 
                    }
                }
            }

            if (powerId == -1)
            {
                return null;
            }

            return new PlayPowerMove(powerId);
        }
    }

    /// <summary>
    /// Base for the scripted actions. It holds the settings read from XML and the shared target
    /// lookups; subclasses must override Execute.
    /// </summary>
    public class CardScriptAction
    {
        protected com.belvaro.QualeniaLog logger = new com.belvaro.QualeniaLog("CardScriptAction");

        public CardScriptAction()
        {
            // MaxQuatity defaults to 1, the same as the subclasses' own limits, so only larger
            // values from XML change their behaviour.
            MaxQuatity = 1;
            Conditions = new List<Condition>();
        }

        [FromXml(PropertyName = "Id")]
        public string Id { get; set; }

        [FromXml(PropertyName = "CardName")]
        public string CardName { get; set; }

        [FromXml(PropertyName = "CardCategory")]
        public string CardCategory { get; set; }

        [FromXml(PropertyName = "MaxQuatity")]
        public int MaxQuatity { get; set; }

        public TargetSelector TargetSelector { get; set; }

        public List<Condition> Conditions { get; set; }

        /// <summary>
        /// Reads attributes first, then the child elements. TargetSelector is parsed by the shared
        /// repository, each child of Conditions becomes a condition, and any child whose name
        /// starts with "If" is added as a condition too. Needs CardScriptController.cardRepository,
        /// which CardScriptController.InitScript sets.
        /// </summary>
        public void Init(XmlElement actionElement)
        {
            this.SetAttributesFromXml(actionElement);

            foreach (XmlElement actionChildElement in actionElement.GetElements())
            {
                if (actionChildElement.Name == "TargetSelector")
                {
                    TargetSelector = CardScriptController.cardRepository.ParseTargetSelector(actionElement.GetChildElement("TargetSelector"));
                }
                else
                if (actionChildElement.Name == "Conditions")
                {
                    foreach (XmlElement conditionChildElement in actionChildElement.GetElements())
                    {
                        Conditions.Add(CardScriptController.cardRepository.GetCondition(conditionChildElement));
                    }
                }
                // This check runs apart from the chain above, so conditions can also sit directly
                // under the action as children whose names start with "If".
                if (actionChildElement.Name.IndexOf("If") == 0)
                {
                    Conditions.Add(CardScriptController.cardRepository.GetCondition(actionChildElement));
                }
            }
        }
        public virtual GameMove Execute(GameContext gameContext)
        {
            throw new Exception("[EncounterAction] [Execute] Method requires implementation");
        }

        /// <summary>
        /// Returns null for an empty name but an empty list when nothing matches; callers treat
        /// both as no match. Matching compares the card's StringId with ordinal string equality.
        /// </summary>
        protected List<ActionCard> GetActionCardsByName(string name, GameContext gameContext)
        {
            List<ActionCard> cardTargets = new List<ActionCard>();

            if (String.IsNullOrEmpty(name))
                return null;

            foreach (ActionCard target in gameContext.GetActionCards() as List<ActionCard>)
            {
                if (target.Card.StringId == name)
                {
                    cardTargets.Add(target);
                }
            }

            return cardTargets;
        }

        /// <summary>
        /// Matches by card Id, so each selected card gives its own action card once.
        /// </summary>
        protected List<ActionCard> GetActionCardsByGameCards(List<GameCard> gameCards, GameContext gameContext)
        {
            List<ActionCard> cardTargets = new List<ActionCard>();

            if (gameCards == null || gameCards.Count == 0)
            {
                return null;
            }

            // The result follows the order of gameCards, not the order of the context's action
            // cards.
            foreach (GameCard gameCard in gameCards)
            {
                foreach (ActionCard target in gameContext.GetActionCards() as List<ActionCard>)
                {
                    if (target.Card.Id == gameCard.Id)
                    {
                        cardTargets.Add(target);
                    }
                }
            }

            return cardTargets;
        }

        /// <summary>
        /// Maps an action element name to its subclass; an unknown name throws.
        /// </summary>
        public static CardScriptAction GetInstance(string action)
        {
            switch (action)
            {
                case "DeclareAttackers":
                    return new DeclareAttackers();
                case "DeclareBlockers":
                    return new DeclareBlockers();
                case "PlayCard":
                    return new PlayCard();
                case "PlayPower":
                    return new PlayPower();
                default:
                    throw new System.Exception(string.Format("Can't find type {0} of CardScriptAction", action));
            }
        }

        /// <summary>
        /// Appends the selector and the card name to the default type name, with no separators
        /// between them.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (TargetSelector != null)
            {
                sb.Append("TargetSelector" + TargetSelector.ToString());
            }
            
            sb.Append("CardName" + CardName);
            return base.ToString() + sb.ToString();
        }
    }
}
