/*
 * Resolves which cards and players an effect may target. A TargetSelector holds one immutable list
 * of TargetSelectorLoc entries, which cross player slots with card locations and narrow them by
 * card filters, and one of TargetSelectorPlayer entries, which narrow player slots by player
 * filters. Flags applied after collection then exclude, include, order or limit the cards.
 * GetEffectTargets runs both lists and returns EffectTarget objects, cards first and players
 * after. Relative player slots become concrete players through the GameState extension methods,
 * using the source card and queue player id, and the Set/Add/Remove methods return a new selector
 * instead of changing the one they are called on.
 */
using Qualenia.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.Immutable;

namespace EpicServerCore
{
    [Serializable]
    public class TargetSelector
    {
        /// <summary>
        /// Starts with empty lists so the getters and GetCardTargets work on a selector that has no
        /// locations or players yet.
        /// </summary>
        public TargetSelector()
        {
            locs = ImmutableList.Create<TargetSelectorLoc>();
            targetPlayers = ImmutableList.Create<TargetSelectorPlayer>();
        }

        /// <summary>
        /// Copies the flags and rebuilds both immutable lists from the source's lists.
        /// </summary>
        public TargetSelector(TargetSelector targetSelector)
        {
            ExcludeSelf = targetSelector.ExcludeSelf;
            ExcludeUntargetable = targetSelector.ExcludeUntargetable;
            IncludeSelf = targetSelector.IncludeSelf;
            OnlySelf = targetSelector.OnlySelf;
            PlayerDriven = targetSelector.PlayerDriven;
            Desc = targetSelector.Desc;
            OrderBy = targetSelector.OrderBy;
            Take = targetSelector.Take;
            locs = ImmutableList.Create<TargetSelectorLoc>().AddRange(targetSelector.locs); 
            targetPlayers = ImmutableList.Create<TargetSelectorPlayer>().AddRange(targetSelector.targetPlayers);
        }

        private ImmutableList<TargetSelectorLoc> locs;

        /// <summary>
        /// Returns a new List on each call, so editing it does not change the selector; use the
        /// Set/Add/Remove methods instead.
        /// </summary>
        public List<TargetSelectorLoc> Locs
        {
            get { return locs.ToList(); }
        }

        private ImmutableList<TargetSelectorPlayer> targetPlayers;

        public List<TargetSelectorPlayer> TargetPlayers
        {
            get { return targetPlayers.ToList(); }
        }

        [FromXml(PropertyName = "ExcludeUntargetable")]
        public bool ExcludeUntargetable { get; set; }

        [FromXml(PropertyName = "ExcludeSelf")]
        public bool ExcludeSelf { get; set; }

        [FromXml(PropertyName = "PlayerDriven")]
        public bool PlayerDriven { get; set; }

        [FromXml(PropertyName = "IncludeSelf")]
        public bool IncludeSelf { get; set; }

        [FromXml(PropertyName = "OnlySelf")]
        public bool OnlySelf { get; set; }

        [FromXml(PropertyName = "SelectCards")]
        public string SelectCards { get; set; }

        [FromXml(PropertyName = "SelectPlayers")]
        public string SelectPlayers { get; set; }

        /// <summary>
        /// Zero means no limit; a positive value keeps that many cards after ordering.
        /// </summary>
        [FromXml(PropertyName = "Take")]
        public int Take { get; set; }

        [FromXml(PropertyName = "Desc")]
        public bool Desc { get; set; }

        /// <summary>
        /// Recognised values are Health, Offense, Defense and Damage; see Ordered.
        /// </summary>
        [FromXml(PropertyName = "OrderBy")]
        public string OrderBy { get; set; }

        public IEnumerable<GameCard> GetCardTargets(GameState state, GameCard selfCard = null, int queuePlayerId = -1)
        {
            // A set, so a card reached through two locations or two player slots is returned once.
            var targets = new HashSet<GameCard>();
            // OnlySelf overrides everything else. Locations, exclusion, IncludeSelf, ordering and
            // Take are all skipped, and the result is just the source card.
            if (OnlySelf)
            {
                targets.Add(selfCard);
                return targets;
            }
            foreach (var l in Locs)
            {
                foreach (var c in l.GetTargets(state, selfCard, queuePlayerId))
                {
                    // Untargetable only protects cards in play; the same card in any other
                    // location is still collected.
                    if (ExcludeUntargetable && c.Is(state, "Untargetable") &&
                        c.Location == CardLocation.InPlay)
                        continue;
                    targets.Add(c);
                }
            }

            // Runs after collection so it also drops the source card when a location produced it.
            // The match is by Id.
            if (ExcludeSelf)
            {
                targets.RemoveWhere(c => c.Id == selfCard.Id);
            }

            // Runs after ExcludeSelf, so with both flags set the source card ends up included.
            if (IncludeSelf)
                targets.Add(selfCard);

            // Take is applied after ordering. For example, OrderBy Health with Desc and Take 1
            // yields the champion with the most remaining health.
            return Take == 0 ? Ordered(targets.ToList(), state) : Ordered(targets.ToList(), state).Take(Take);
        }

        private List<GameCard> Ordered(List<GameCard> set, GameState state)
        {
            // With no OrderBy, the cards keep the set's enumeration order.
            if (String.IsNullOrEmpty(OrderBy))
                return set;

            // Once OrderBy is set, every card must be a Champion, because Cast fails on the first
            // other card when ToList enumerates. An OrderBy value missing from the switch still
            // casts but keeps the input order.
            var newset = set.Cast<Champion>();
            switch (OrderBy)
            {
                case "Health":
                    // Uses Defense minus Damage, the same figure HealthCardFilter compares.
                    newset = Desc ? newset.OrderByDescending(c => c.Defense(state)-c.Damage(state)) : newset.OrderBy(c => c.Defense(state) - c.Damage(state));
                    break;
                case "Offense":
                    newset = Desc ? newset.OrderByDescending(c => c.Offense(state, true)) : newset.OrderBy(c => c.Offense(state, true));
                    break;
                case "Defense":
                    newset = Desc ? newset.OrderByDescending(c => c.Defense(state)) : newset.OrderBy(c => c.Defense(state));
                    break;
                case "Damage":
                    newset = Desc ? newset.OrderByDescending(c => c.Damage(state)) : newset.OrderBy(c => c.Damage(state));
                    break;
            }
            return newset.Cast<GameCard>().ToList();
        }

        public IEnumerable<GamePlayer> GetPlayerTargets(GameState state, GameCard card = null, int queuePlayerId = -1)
        {
            // Unlike card targets, players are not de-duplicated, so two slots resolving to the
            // same player yield that player twice.
            return TargetPlayers.SelectMany(pl => pl.GetPlayers(state, card, queuePlayerId));
        }

        /// <summary>
        /// The excludeUntargetable parameter applies only to players; untargetable cards are
        /// governed by the ExcludeUntargetable property inside GetCardTargets.
        /// </summary>
        public List<EffectTarget> GetEffectTargets(GameState state, GameCard selfCard, bool excludeUntargetable = true, int queuePlayerId = -1)
        {
            var ctargets = GetCardTargets(state, selfCard, queuePlayerId).Select(c =>  new EffectTarget(c, state));
            var ptargets = GetPlayerTargets(state, selfCard, queuePlayerId).ToList();

            var ptargets2 = excludeUntargetable ? ptargets.Where(pl => !pl.Is(state, "Untargetable")) : ptargets;
            // Cards come before players in the returned list.
            return ctargets.Concat(ptargets2.Select(pl => new EffectTarget(pl))).ToList();
        }

        /// <summary>
        /// Only the lists and the four self/untargetable flags appear; ordering and Take are not
        /// shown.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            if (TargetPlayers != null)
                TargetPlayers.ToList().ForEach(p => sb.Append(p.ToString()));       
            if (Locs != null)
                Locs.ToList().ForEach(l => sb.Append("|" + l.ToString()));
            sb.Append("|ExcludeUntargetable" + (ExcludeUntargetable.ToString()));
            sb.Append("|ExcludeSelf" + (ExcludeSelf.ToString()));
            sb.Append("|IncludeSelf" + (IncludeSelf.ToString()));
            sb.Append("|OnlySelf" + (OnlySelf.ToString()));
            return base.ToString() + sb.ToString(); 
        }

        /// <summary>
        /// Each builder copies every flag and list into a new selector and changes only the member
        /// it is named for.
        /// </summary>
        public TargetSelector AddLocation(TargetSelectorLoc location)
        {
            return new TargetSelector
            {
                ExcludeSelf = ExcludeSelf,
                ExcludeUntargetable = ExcludeUntargetable,
                IncludeSelf = IncludeSelf,
                OnlySelf = OnlySelf,
                PlayerDriven = PlayerDriven,
                Desc = Desc,
                OrderBy = OrderBy,
                Take = Take,
                locs = locs.Add(location),
                targetPlayers = ImmutableList.Create<TargetSelectorPlayer>().AddRange(targetPlayers)
            };
        }

        /// <summary>
        /// Drops the first entry equal to location; with no match, the new selector keeps all its
        /// locations.
        /// </summary>
        public TargetSelector RemoveLocation(TargetSelectorLoc location)
        {
            return new TargetSelector
            {
                ExcludeSelf = ExcludeSelf,
                ExcludeUntargetable = ExcludeUntargetable,
                IncludeSelf = IncludeSelf,
                OnlySelf = OnlySelf,
                PlayerDriven = PlayerDriven,
                Desc = Desc,
                OrderBy = OrderBy,
                Take = Take,
                locs = locs.Remove(location),
                targetPlayers = ImmutableList.Create<TargetSelectorPlayer>().AddRange(targetPlayers)
            };
        }

        public TargetSelector SetLocations(params TargetSelectorLoc[] locations)
        {
            return new TargetSelector
            {
                ExcludeSelf = ExcludeSelf,
                ExcludeUntargetable = ExcludeUntargetable,
                IncludeSelf = IncludeSelf,
                OnlySelf = OnlySelf,
                PlayerDriven = PlayerDriven,
                Desc = Desc,
                OrderBy = OrderBy,
                Take = Take,
                locs = ImmutableList.Create(locations),
                targetPlayers = ImmutableList.Create<TargetSelectorPlayer>().AddRange(targetPlayers)
            };
        }

        /// <summary>
        /// Replaces the player entries wholesale and copies the card locations unchanged.
        /// </summary>
        public TargetSelector SetPlayers(params TargetSelectorPlayer[] players)
        {
            return new TargetSelector
            {
                ExcludeSelf = ExcludeSelf,
                ExcludeUntargetable = ExcludeUntargetable,
                IncludeSelf = IncludeSelf,
                OnlySelf = OnlySelf,
                PlayerDriven = PlayerDriven,
                Desc = Desc,
                OrderBy = OrderBy,
                Take = Take,
                locs = ImmutableList.Create<TargetSelectorLoc>().AddRange(locs),
                targetPlayers = ImmutableList.Create(players)
            };
        }

        public TargetSelector SetExcludeUntargetable(bool value)
        {
            return new TargetSelector
            {
                ExcludeSelf = ExcludeSelf,
                ExcludeUntargetable = value,
                IncludeSelf = IncludeSelf,
                OnlySelf = OnlySelf,
                PlayerDriven = PlayerDriven,
                Desc = Desc,
                OrderBy = OrderBy,
                Take = Take,
                locs = ImmutableList.Create<TargetSelectorLoc>().AddRange(locs),
                targetPlayers = ImmutableList.Create<TargetSelectorPlayer>().AddRange(targetPlayers)
            };
        }
    }
   
    /// <summary>
    /// One card source: every listed player slot crossed with every listed location, keeping cards
    /// that pass all card filters.
    /// </summary>
    [Serializable]
    public class TargetSelectorLoc
    {
        public TargetSelectorLoc ()
        {
            // An empty Player array makes GetTargets return nothing until players are set.
            Player = new TargetSelectorPlayerEnum[0];
            cardFilters = ImmutableList.Create<TargetCardFilter> ();
        }

        [FromXml(PropertyName = "Player")]
        public TargetSelectorPlayerEnum[] Player { get; set; }

        [FromXml(PropertyName = "Loc")]
        public CardLocation[] Loc;

        ImmutableList<TargetCardFilter> cardFilters; 

        public List<TargetCardFilter> CardFilters
        {
            get { return cardFilters.ToList(); }
        }

        /// <summary>
        /// Copies the filter list, but the Loc array is shared by reference with the original.
        /// </summary>
        public TargetSelectorLoc SetPlayers(TargetSelectorPlayerEnum[] players)
        {
            return new TargetSelectorLoc
            {
                Player = players,
                cardFilters = ImmutableList.Create<TargetCardFilter>().AddRange(cardFilters),
                Loc  = Loc
            };
        }

        public TargetSelectorLoc SetCardFilters(params TargetCardFilter[] filters)
        {
            return new TargetSelectorLoc
            {
                Player = Player,
                cardFilters = ImmutableList.Create(filters),
                Loc = Loc
            };
        }

        /// <summary>
        /// All filters must pass, checked in list order with a stop at the first failure. An empty
        /// filter list accepts every card.
        /// </summary>
        private bool IsCardFilter(GameCard c, GameState state)
        {
            foreach (var f in CardFilters)
            {
                if (!f.IsValid(c, state))
                    return false;
            }
            return true;
        }

        public IEnumerable<GameCard> GetTargets(GameState state, GameCard source, int queuePlayerId)
        {
            // Two player slots and three locations make six GetCards calls. Each one resolves its
            // slot to a player id first, then filters the cards lazily as the result is
            // enumerated.
            return Player.SelectMany(p => Loc.SelectMany(l => state.GetCards(l, state.GetPlayer(p, source, queuePlayerId).PlayerId).Where(c => IsCardFilter(c, state))));

        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            if (Player != null)
                Player.ToList().ForEach(p => sb.Append(p.ToString()));
            if (Loc != null)
                Loc.ToList().ForEach(l => sb.Append(l.ToString()));
            if (CardFilters != null)
                CardFilters.ToList().ForEach(f => sb.Append(f.ToString()));
            return base.ToString() + sb.ToString(); 
        }
    }

    [Serializable]
    public class TargetSelectorPlayer
    {
        public TargetSelectorPlayer()
        {
        }

        [FromXml(PropertyName = "Player")]
        public TargetSelectorPlayerEnum[] Player { get; set; }


        /// <summary>
        /// Every entry must pass for a player to be kept.
        /// </summary>
        public TargetPlayerFilter[] PlayerFilters;

        private bool IsPlayerFilter(GamePlayer p, GameState state)
        {
            foreach (var f in PlayerFilters)
            {
                if (!f.IsValid(p, state))
                    return false;
            }

            return true;
        }

        public IEnumerable<GamePlayer> GetPlayers(GameState state, GameCard card, int queuePlayerId)
        {
            // Resolves each slot to a player, then keeps those passing every filter. This is lazy,
            // so players are looked up when the result is enumerated.
            return Player.Select(p => state.GetPlayer(p, card, queuePlayerId)).Where(p => IsPlayerFilter(p, state));
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            if (Player != null)
                Player.ToList().ForEach(p => sb.Append(p.ToString()));
            return base.ToString() + sb.ToString(); 
        }
    }

    [Serializable]
    public static class GameState_TargetSelectorPlayer
    {
        /// <summary>
        /// Maps a relative slot to a concrete player. Queue needs queuePlayerId, and Owner and
        /// Controller need a card. With a null card, Opponent falls back to the player opposite the
        /// initiative player.
        /// </summary>
        public static GamePlayer GetPlayer(this GameState state, TargetSelectorPlayerEnum pl, GameCard card, int queuePlayerId = -1)
        {
            switch(pl)
            {
                case TargetSelectorPlayerEnum.Current:
                    return state.CurrentPlayer;
                case TargetSelectorPlayerEnum.Next:
                    return state.NextPlayer;
                case TargetSelectorPlayerEnum.Initiative:
                    return state.InitiativePlayer;
                case TargetSelectorPlayerEnum.Queue:
                    return state.GetPlayer(queuePlayerId);
                case TargetSelectorPlayerEnum.Owner:
                    return state.GetPlayer(card.OwnerId);
                case TargetSelectorPlayerEnum.Controller:
                    return state.GetPlayer(card.ControllerId(state));
                case TargetSelectorPlayerEnum.Opponent:
                    // if card is empty then assume initiative player
                    return state.OtherPlayer(card == null ? state.InitiativePlayer.PlayerId : card.ControllerId(state));
            }

            throw new ArgumentOutOfRangeException(pl.ToString());
        }

        /// <summary>
        /// Overload without a card: it handles only Current, Next, Initiative and Opponent, where
        /// Opponent is always opposite the initiative player. Queue, Owner and Controller throw
        /// ArgumentOutOfRangeException here.
        /// </summary>
        public static GamePlayer GetPlayer(this GameState state, TargetSelectorPlayerEnum pl)
        {
            switch (pl)
            {
                case TargetSelectorPlayerEnum.Current:
                    return state.CurrentPlayer;
                case TargetSelectorPlayerEnum.Next:
                    return state.NextPlayer;
                case TargetSelectorPlayerEnum.Initiative:
                    return state.InitiativePlayer;
              
                case TargetSelectorPlayerEnum.Opponent:
                    return state.OtherPlayer(state.InitiativePlayer.PlayerId);
            }

            throw new ArgumentOutOfRangeException(pl.ToString());
        }    
    }  
}
