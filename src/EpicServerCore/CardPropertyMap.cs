/*
 * Stores card properties immutably, indexed two ways: by owning card id and then property name,
 * and by the property's timing (its Duration). Add and Remove return a new map with both indexes
 * updated together, so each property sits in one list of each index, and the receiver is left
 * unchanged. Lookups of missing keys give empty collections rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json;

namespace EpicServerCore
{
    [Serializable]
    public class CardPropertyMap
    {
        ImmutableDictionary<int, ImmutableDictionary<string, ImmutableList<CardProperty>>> _map;
        ImmutableDictionary<int, ImmutableList<CardProperty>> _timingMap;
        private CardPropertyMap(ImmutableDictionary<int, ImmutableDictionary<string, ImmutableList<CardProperty>>> map, ImmutableDictionary<int, ImmutableList<CardProperty>> timing)
        {
            _map = map;
            _timingMap = timing;
        }
        /// <summary>
        /// Applies f to the list stored under id and name and returns the rebuilt outer dictionary.
        /// An empty result drops the name key, but the id key stays, possibly holding an empty
        /// dictionary.
        /// </summary>
        ImmutableDictionary<int, ImmutableDictionary<string, ImmutableList<CardProperty>>> Mutate(int id, string name, Func<ImmutableList<CardProperty>, ImmutableList<CardProperty>> f)
        {
            ImmutableDictionary<string, ImmutableList<CardProperty>> properties = GetPropertiesById(id);
            ImmutableList<CardProperty> cardProps = GetPropertiesByName(properties, name);
            ImmutableList<CardProperty> newList = f(cardProps);
            if (newList.Count > 0)
                return _map.SetItem(id, properties.SetItem(name, newList));
            else
                return _map.SetItem(id, properties.Remove(name));
        }

        /// <summary>
        /// Same pattern for the timing index, except that a list which becomes empty removes the
        /// timing key entirely.
        /// </summary>
        ImmutableDictionary<int, ImmutableList<CardProperty>> Mutate(BuffTiming timing, Func<ImmutableList<CardProperty>, ImmutableList<CardProperty>> f)
        {
            ImmutableList<CardProperty> props = GetPropertiesByTiming(timing);
            ImmutableList<CardProperty> newList = f(props);
            if (newList.Count > 0)
                return _timingMap.SetItem((int)timing, newList);
            else
                return _timingMap.Remove((int)timing);
        }

        /// <summary>
        /// For example, adding a property named "Airborne" owned by card 5 appends it to the list
        /// under 5 and "Airborne" and to the list under its Duration. Adding the same property
        /// twice stores it twice.
        /// </summary>
        public CardPropertyMap Add(CardProperty prop)
        {
            return new CardPropertyMap(
                Mutate(prop.OwnerId, prop.Name, l => l.Add(prop)),
                Mutate(prop.Duration, l => l.Add(prop)));
        }

        /// <summary>
        /// ImmutableList.Remove drops only the first equal item and leaves the list as it was when
        /// none matches.
        /// </summary>
        public CardPropertyMap Remove(CardProperty prop)
        {
            return new CardPropertyMap(
                Mutate(prop.OwnerId, prop.Name, l => l.Remove(prop)),
                Mutate(prop.Duration, l => l.Remove(prop)));
        }

        public IEnumerable<CardProperty> AllProperties(BuffTiming timing)
        {
            return GetPropertiesByTiming(timing);
        }

        public IEnumerable<CardProperty> AllProperties(int id)
        {
            //iterate all properties for card with given Id
            return GetPropertiesById(id).SelectMany(kv => kv.Value);
        }

        public IEnumerable<string> AllPropertyNames(int id)
        {
            //iterate all property names for card with given Id
            return GetPropertiesById(id).Keys;
        }

        public IEnumerable<CardProperty> AllProperties(int id, string name)
        {
            return GetPropertiesByName(GetPropertiesById(id), name);
        }

        ImmutableList<CardProperty> GetPropertiesByTiming(BuffTiming timing)
        {
            ImmutableList<CardProperty> props;
            if (!_timingMap.TryGetValue((int)timing, out props))
                props = ImmutableList<CardProperty>.Empty;

            return props;
        }

        ImmutableDictionary<string, ImmutableList<CardProperty>> GetPropertiesById(int id)
        {
            ImmutableDictionary<string, ImmutableList<CardProperty>> props;
            if (!_map.TryGetValue(id, out props))
                props = ImmutableDictionary<string, ImmutableList<CardProperty>>.Empty;

            return props;
        }

        ImmutableList<CardProperty> GetPropertiesByName(ImmutableDictionary<string, ImmutableList<CardProperty>> v, string name)
        {
            ImmutableList<CardProperty> cardProps;
            if (!v.TryGetValue(name, out cardProps))
                cardProps = ImmutableList<CardProperty>.Empty;

            return cardProps;
        }

        /// <summary>
        /// Copies the timing list first, then removes each property in turn from the accumulating
        /// map, so every removal also clears that property from the per-card index.
        /// </summary>
        public CardPropertyMap RemoveAll(BuffTiming timing)
        {
            List<CardProperty> props = AllProperties(timing).ToList();
            return props.Aggregate(this, (d, p) => d.Remove(p));
        }

        public static CardPropertyMap Empty = new CardPropertyMap(ImmutableDictionary<int, ImmutableDictionary<string, ImmutableList<CardProperty>>>.Empty, ImmutableDictionary<int, ImmutableList<CardProperty>>.Empty);
    }
}
