/*
 * Holds a named group of buffs attached to the card whose id is OwnerId. The copy constructor
 * clones each buff through BuffCloneFactory into a new list, and ToString joins the buffs' texts
 * with "/".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EpicServerCore
{
    [Serializable]
    [Obfuscation(ApplyToMembers = true, Exclude = false)]
    public class Counter
    {
        public int OwnerId { get; set; }
        public List<BuffBase> Buffs { get; private set; }
        public string Id { get; private set; }

        public Counter(string id, int ownerId)
        {
            Id = id;
            Buffs = new List<BuffBase>();
            OwnerId = ownerId;
        }
        public Counter(Counter src)
        {
            Buffs = src.Buffs.Select(BuffCloneFactory.Clone).ToList();
            Id = src.Id;
            OwnerId = src.OwnerId;
        }

        public override string ToString()
        {
            return string.Join("/", Buffs.Select(b => b.ToString()).ToArray());
        }
    }

}
