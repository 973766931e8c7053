/*
 * Keeps game cards immutably in three synchronized views: a dictionary by card id, a list in
 * insertion order, and one list per card location. Every change returns a new map built from
 * updated copies of all three views and leaves the receiver untouched.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace EpicServerCore
{
    [Serializable]
    public class CardsMap
    {
        ImmutableDictionary<int, GameCard> _map;
        ImmutableList<GameCard> _list;
        ImmutableDictionary<int, ImmutableList<GameCard>> _locations;
        private CardsMap(ImmutableDictionary<int, GameCard> map, ImmutableList<GameCard> list, ImmutableDictionary<int, ImmutableList<GameCard>> locations)
        {
            _map = map;
            _list = list;
            _locations = locations;
        }
        /// <summary>
        /// Rebuilds the location index with f applied to the list at loc. Unlike CardPropertyMap,
        /// an empty result is still stored.
        /// </summary>
        ImmutableDictionary<int, ImmutableList<GameCard>> Mutate(CardLocation loc, Func<ImmutableList<GameCard>, ImmutableList<GameCard>> f)
        {
            ImmutableList<GameCard> props;
            if (!_locations.TryGetValue((int)loc, out props))
                props = ImmutableList<GameCard>.Empty;

            return _locations.Remove((int)loc).Add((int)loc, f(props));
        }

        /// <summary>
        /// Throws KeyNotFoundException if the id is unknown or its location has no entry. When
        /// predicate rejects the card, the same map is returned. Otherwise f is called separately
        /// for the dictionary, the list and the location view, and the new card is placed in the
        /// old card's location list.
        /// </summary>
        public CardsMap Replace(int id, Func<GameCard, GameCard> f, Func<GameCard, bool> predicate)
        {
            var oldCard = _map[id];
            var oldList = _locations[(int)oldCard.Location];
            if (predicate(oldCard))
                return new CardsMap(_map.Remove(id).Add(id, f(oldCard)),
                    _list.Replace(oldCard, f(oldCard)),
                    Mutate(oldCard.Location, l => l.Replace(oldCard, f(oldCard))));
            else
                return this;
        }

        /// <summary>
        /// Puts the card first in both the overall list and its location list.
        /// </summary>
        public CardsMap Prepend(GameCard card)
        {
            return new CardsMap(_map.Add(card.Id, card),
                _list.Insert(0, card),
                Mutate(card.Location, l => l.Insert(0, card)));
        }

        /// <summary>
        /// The dictionary Add throws when the id is already present with a different card.
        /// </summary>
        public CardsMap Add(GameCard card)
        {
            return new CardsMap(_map.Add(card.Id, card),
                _list.Add(card),
                Mutate(card.Location, l => l.Add(card)));
        }

        public CardsMap Remove(GameCard card)
        {
            return new CardsMap(_map.Remove(card.Id),
                _list.Remove(card),
                Mutate(card.Location, l => l.Remove(card)));
        }

        /// <summary>
        /// Looks the card up by id first, so an unknown id throws.
        /// </summary>
        public CardsMap Remove(int card)
        {
            var c = _map[card];
            return new CardsMap(_map.Remove(card),
                _list.Remove(c),
                Mutate(c.Location, l => l.Remove(c)));
        }

        public GameCard GetCard(int id)
        {
            return _map.ContainsKey(id) ? _map[id] : null;
        }

        /// <summary>
        /// A location with no entry yields the shared empty list.
        /// </summary>
        public IEnumerable<GameCard> GetLocation(CardLocation loc)
        {
            ImmutableList<GameCard> props;
            if (!_locations.TryGetValue((int)loc, out props))
                props = Empty._list;

            return props;
        }

        public IEnumerable<GameCard> AllCards
        {
            get { return _list; }
        }

        public static CardsMap Empty = new CardsMap(ImmutableDictionary<int, GameCard>.Empty, ImmutableList<GameCard>.Empty, ImmutableDictionary<int, ImmutableList<GameCard>>.Empty);
    }
}
