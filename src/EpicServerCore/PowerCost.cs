/*
 * Costs a power can demand. Each cost pairs IsPayable, a check against the current state, with
 * Pay, which returns a new GameContext holding the changed state. The coin, expend and health
 * costs also add an action describing the change. CostType maps an instance back to PowerCostEnum,
 * and GetInstance builds a cost from its type name.
 */
using System;
using System.Collections.Generic;

namespace EpicServerCore
{
    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class BreakPowerCost : PowerCost
    {
        public BreakPowerCost() { }

        public override bool IsPayable(GameCard card, GameState state)
        {
            // Cards with the Unbreakable property, or cards outside InPlay, cannot pay this cost.
            return ! card.Is(state, "Unbreakable") && card.Location == CardLocation.InPlay;
        }

        public override GameContext Pay(GameContext gameContext, GameCard card)
        {
            // Continuous effects are resolved right after the break, so the returned state already
            // reflects it.
            return gameContext.Break(new List<GameCard>() { card as Champion }).ResolveContinuousEffects();
        }
    }

    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class CoinPowerCost : PowerCost
    {
        public CoinPowerCost() { }

        public override bool IsPayable(GameCard card, GameState state)
        {
            return state.GetPlayer(card.ControllerId(state)).CanPay(card, state);
        }

        public override GameContext Pay(GameContext gameContext, GameCard card)
        {
            // Gold is paid inside WithState. The action then reads the player data from the
            // updated state, so it reports the player after payment.
            gameContext = gameContext.WithState(s => s.WithPlayer(s.GetPlayer(card.ControllerId(s)).PayGold(card, s)));
            return gameContext.AddAction(new SetPlayerAction(gameContext.State.GetPlayerData(card.ControllerId(gameContext.State))));
        }
    }

    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class ExpendPowerCost : PowerCost
    {
        public ExpendPowerCost() { }

        public override bool IsPayable(GameCard card, GameState state)
        {
            // This is a hard cast, so a card that is not a Champion throws InvalidCastException
            // here.
            var champion = (Champion)card;
            // Prepared or Flipped champions can expend; a Deploying champion can do so only if it
            // also has Blitz.
            return (champion.Position == CardPosition.Prepared || champion.Position == CardPosition.Flipped)
                && (!champion.Is(state, "Deploying") || champion.Is(state, "Blitz"));
        }

        public override GameContext Pay(GameContext gameContext, GameCard card)
        {
            // player action for display
            var champion = card as Champion;
            // A card that is not a Champion leaves the context unchanged.
            if (champion != null)
            {
                // The expended copy is stored through SetCard and then sent in a SetCardsAction
                // built from the updated state.
                Champion newCard = champion.SetPosition(CardPosition.Expended);
                gameContext = gameContext.WithState(s => s.SetCard(newCard));
                return gameContext.AddAction(new SetCardsAction(new CardData[] { newCard.CardData(gameContext.State) }));
            }
            return gameContext;
        }
    }

    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class HealthPowerCost : PowerCost
    {
        [Qualenia.Xml.FromXml(PropertyName = "Health")]
        public int Health = 1;

        public HealthPowerCost() { }

        public HealthPowerCost(HealthPowerCost src)
        {
            this.Health = src.Health;
        }

        public override bool IsPayable(GameCard card, GameState state)
        {
            var player = state.GetPlayer(card.ControllerId(state));
            // Checks only that the controller's health is above zero, not that it covers Health.
            return player.Health > 0;
        }

        public override GameContext Pay(GameContext gameContext, GameCard card)
        {
            // Health is subtracted by passing its negative to AddHealth, so the default of 1 takes
            // one point.
            gameContext = gameContext.WithState(s => s.WithPlayer(s.GetPlayer(card.ControllerId(s)).AddHealth(-Health)));
            return gameContext.AddAction(new SetPlayerAction(gameContext.State.GetPlayerData(card.ControllerId(gameContext.State))));
        }
    }

    [Serializable, System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public abstract class PowerCost
    {
        public abstract bool IsPayable(GameCard card, GameState state);
        public abstract GameContext Pay(GameContext gameContext, GameCard card);

        protected PowerCost() { }

        public PowerCostEnum CostType
        {
            get
            {
                // These are exact type checks, so subclasses and any other cost type, including
                // RemoveCounter, report Expend.
                if (this.GetType() == typeof(BreakPowerCost))
                    return PowerCostEnum.Break;
                if (this.GetType() == typeof(CoinPowerCost))
                    return PowerCostEnum.Coin;
                if (this.GetType() == typeof(HealthPowerCost))
                    return PowerCostEnum.Health;
                else
                    return PowerCostEnum.Expend;
            }
        }

        #region ### Factory ###
        /// <summary>
        /// Maps a cost type name to a new default instance. Unknown names throw a general Exception
        /// that names the type.
        /// </summary>
        public static PowerCost GetInstance(String type)
        {
            switch (type)
            {
                case "BreakPowerCost": return new BreakPowerCost();
                case "CoinPowerCost": return new CoinPowerCost();
                case "ExpendPowerCost": return new ExpendPowerCost();
                case "HealthPowerCost": return new HealthPowerCost();
                case "RemoveCounter": return new RemoveCounter();
            }
            throw new System.Exception(String.Format("Can't find type {0} of PowerCost", type));
        }
        #endregion ### Factory ###
    }
}
