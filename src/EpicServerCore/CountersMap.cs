/*
 * Maps each card id immutably to the counters that card owns. Add and Remove return a new map, and
 * a missing id reads as an empty list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace EpicServerCore
{
    [Serializable]
    public class CountersMap
    {
        ImmutableDictionary<int, ImmutableList<Counter>> _map;
        private CountersMap(ImmutableDictionary<int, ImmutableList<Counter>> map)
        {
            _map = map;
        }
        /// <summary>
        /// Applies f to the card's list and stores the result even when empty, so an id stays
        /// present after its last counter is removed.
        /// </summary>
        ImmutableDictionary<int, ImmutableList<Counter>> Mutate(int id, Func<ImmutableList<Counter>, ImmutableList<Counter>> f)
        {
            ImmutableList<Counter> props = GetCountersById(id);
            return _map.SetItem(id, f(props));
        }

        public CountersMap Add(Counter prop)
        {
            return new CountersMap(
                Mutate(prop.OwnerId, l => l.Add(prop)));
        }

        public CountersMap Remove(Counter prop)
        {
            return new CountersMap(
                Mutate(prop.OwnerId, l => l.Remove(prop)));
        }

        public IEnumerable<Counter> AllCounters(int id)
        {
            return GetCountersById(id);
        }

        ImmutableList<Counter> GetCountersById(int id)
        {
            ImmutableList<Counter> props;
            if (!_map.TryGetValue(id, out props))
                props = ImmutableList<Counter>.Empty;

            return props;
        }

        /// <summary>
        /// Copies the card's counters first and then removes each one in turn. ImmutableList.Remove
        /// drops the first equal entry.
        /// </summary>
        public CountersMap RemoveAll(int id)
        {
            List<Counter> props = AllCounters(id).ToList();
            return props.Aggregate(this, (d, p) => d.Remove(p));
        }

        public static CountersMap Empty = new CountersMap(ImmutableDictionary<int, ImmutableList<Counter>>.Empty);
    }

}
