/*
 * Keeps buffs in an immutable index with three views of the same buffs: by owner id, by timing and
 * by source string id. Add and Remove never change a map; each builds the three updated
 * dictionaries and returns a new map, so a caller must keep the returned value, and older
 * references still see the old contents. Queries read the owner and timing views; the source view
 * is kept in step but is read only while updating it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace EpicServerCore
{
    [Serializable]
    public class BuffMap
    {
        /// <summary>
        /// Buffs grouped by OwnerId; each Add puts the buff into exactly one list in each of the
        /// three dictionaries.
        /// </summary>
        private ImmutableDictionary<int, ImmutableList<BuffBase>> _map;
        private ImmutableDictionary<int, ImmutableList<BuffBase>> _timingMap;
        private ImmutableDictionary<string, ImmutableList<BuffBase>> _sourceMap;

        public static BuffMap Empty = new BuffMap(
            ImmutableDictionary<int, ImmutableList<BuffBase>>.Empty,
            ImmutableDictionary<int, ImmutableList<BuffBase>>.Empty,
            ImmutableDictionary<string, ImmutableList<BuffBase>>.Empty);

        private BuffMap(ImmutableDictionary<int, ImmutableList<BuffBase>> map, ImmutableDictionary<int, ImmutableList<BuffBase>> timing, ImmutableDictionary<string, ImmutableList<BuffBase>> source)
        {
            _map = map;
            _timingMap = timing;
            _sourceMap = source;
        }

        /// <summary>
        /// Counts timing keys, not buffs, and Remove leaves an emptied list under its key: two
        /// Permanent buffs added and then removed still give 1.
        /// </summary>
        public int Count => _timingMap.Count;

        /// <summary>
        /// Reads the list for id, or an empty one if absent, applies f and stores the result under
        /// id in a new dictionary; the other two overloads do the same per timing and per source.
        /// </summary>
        private ImmutableDictionary<int, ImmutableList<BuffBase>> Mutate(int id, Func<ImmutableList<BuffBase>, ImmutableList<BuffBase>> f)
        {
            var list = GetBuffsById(id);
            return _map.SetItem(id, f(list));
        }

        private ImmutableDictionary<int, ImmutableList<BuffBase>> Mutate(BuffTiming timing, Func<ImmutableList<BuffBase>, ImmutableList<BuffBase>> f)
        {
            var list = GetBuffsByTiming(timing);
            return _timingMap.SetItem((int)timing, f(list));
        }

        private ImmutableDictionary<string, ImmutableList<BuffBase>> Mutate(string source, Func<ImmutableList<BuffBase>, ImmutableList<BuffBase>> f)
        {
            var list = GetBuffsBySource(source);
            return _sourceMap.SetItem(source, f(list));
        }

        /// <summary>
        /// Nothing stops duplicates: adding a buff equal to one already present stores it twice in
        /// each list.
        /// </summary>
        public BuffMap Add(BuffBase prop)
        {
            return new BuffMap(Mutate(prop.OwnerId, l => l.Add(prop)), Mutate(prop.Duration, l => l.Add(prop)), Mutate(prop.SourceStringId, l => l.Add(prop)));
        }

        /// <summary>
        /// ImmutableList.Remove drops the first item equal under BuffBase.Equals, not necessarily
        /// the same instance, and leaves the list unchanged when none matches.
        /// </summary>
        public BuffMap Remove(BuffBase prop)
        {
            return new BuffMap(Mutate(prop.OwnerId, l => l.Remove(prop)), Mutate(prop.Duration, l => l.Remove(prop)), Mutate(prop.SourceStringId, l => l.Remove(prop)));
        }

        public IEnumerable<BuffBase> AllBuffs(BuffTiming timing)
        {
            return GetBuffsByTiming(timing);
        }

        public IEnumerable<BuffBase> AllBuffs(int id)
        {
            return GetBuffsById(id);
        }

        public IEnumerable<BuffBase> AllBuffs(int id, string source)
        {
            return AllBuffs(id, source, b => true);
        }

        /// <summary>
        /// Source is matched with ==, which is case-sensitive, unlike the case-insensitive match in
        /// BuffBase.Equals.
        /// </summary>
        public IEnumerable<BuffBase> AllBuffs(int id, string source, Func<BuffBase, bool> predicate)
        {
            return AllBuffs(id).Where(b => b.SourceStringId == source && predicate(b));
        }

        public IEnumerable<BuffBase> AllBuffs(int id, Func<BuffBase, bool> predicate)
        {
            return AllBuffs(id).Where(predicate);
        }

        private ImmutableList<BuffBase> GetBuffsByTiming(BuffTiming timing)
        {
            return _timingMap.TryGetValue((int)timing, out var buffs) ? buffs : ImmutableList<BuffBase>.Empty;
        }

        private ImmutableList<BuffBase> GetBuffsById(int id)
        {
            return _map.TryGetValue(id, out var buffs) ? buffs : ImmutableList<BuffBase>.Empty;
        }

        private ImmutableList<BuffBase> GetBuffsBySource(string name)
        {
            return _sourceMap.TryGetValue(name, out var buffs) ? buffs : ImmutableList<BuffBase>.Empty;
        }

        public BuffMap RemoveAll(BuffTiming timing, Func<BuffBase, bool> predicate)
        {
            // ToList fixes the matches before removal starts; Aggregate then threads the map
            // through Remove, so three matches build three maps and return the last.
            var effects = AllBuffs(timing).Where(predicate).ToList();
            return effects.Aggregate(this, (d, p) => d.Remove(p));
        }

        public BuffMap RemoveAll(int id)
        {
            var effects = AllBuffs(id).ToList();
            return effects.Aggregate(this, (d, p) => d.Remove(p));
        }

        public BuffMap RemoveAll(int id, Func<BuffBase, bool> predicate)
        {
            var effects = AllBuffs(id).Where(b => predicate(b)).ToList();
            return effects.Aggregate(this, (d, p) => d.Remove(p));
        }
    }
}
