/*
 * Bridges Lua-defined campaign encounters, run through MoonSharp, to C# objects. An
 * EncounterScript takes a table holding a name plus init and result closures. Start hands init an
 * EncounterStart to fill in. GetResult passes the result closure an EncounterResultScript whose
 * factories build the reward it returns. DeckGenerator is an immutable builder for the AI deck,
 * where each call returns a new generator over the same card database. LoopScript turns encounter
 * tables into LoopEncounter values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using EpicCardsShared;
using MoonSharp.Interpreter;

namespace epic.campaign2
{
    static class Helpers
    {
        /// <summary>
        /// Shuffles in place from the end and returns the same list; random(m) must return a value
        /// from 0 to m-1. For three items, index 2 is swapped with random(3), then index 1 with
        /// random(2).
        /// </summary>
        public static List<T> ShuffleList<T>(this List<T> list, Func<int, int> random)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = random(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
            return list;
        }
    }

    public class EncounterScript
    {
        public EncounterScript(Dictionary<string, object> table)
        {
            this.Name = GetNotNull<string>(table, "name");
            this.InitFunc = GetNotNull<Closure>(table, "init");
            this.ResultFunc = GetNotNull<Closure>(table, "result");
        }

        public string Name { get; set; }
        Closure InitFunc { get; set; }
        Closure ResultFunc { get; set; }

        /// <summary>
        /// A missing key throws KeyNotFoundException carrying that key; a value of another type
        /// comes back as null through the as cast.
        /// </summary>
        static T GetNotNull<T>(Dictionary<string, object> table, string name) where T : class
        {
            object res = null;
            if (table.TryGetValue(name, out res))
            {
                return res as T;
            }
            throw new KeyNotFoundException(name);
        }

        public EncounterStart Start()
        {
            var encStart = new EncounterStart();
            // The init closure sees the object with AiHealth already set to 30 and may overwrite
            // it or set AiDeck.
            InitFunc.Call(encStart);
            return encStart;
        }

        public EncounterResult GetResult(bool win)
        {
            var script = new EncounterResultScript { IsWin = win };
            // The closure's return value, built by CardReward or Empty, is converted back into an
            // EncounterResult by ToObject.
            return ResultFunc.Call(script).ToObject<EncounterResult>();
        }
    }
   
    public class EncounterStart
    {
        public Deck AiDeck;
        public int AiHealth = 30;
    }

    public class EncounterResultScript
    {
        public EncounterResultScript()
        {
        }

        public bool IsWin { get; set; }

        public EncounterCardReward CardReward(int count, string card)
        {
            return new EncounterCardReward { Count = count, Card = card };
        }

        public EncounterEmptyResult Empty()
        {
            return new EncounterEmptyResult();
        }
    }

    public class EncounterResult
    {
    }

    public class EncounterEmptyResult : EncounterResult
    {
    }

    public class EncounterCardReward : EncounterResult
    {
        public int Count { get; set; }
        public string Card { get; set; }
    }

    public class DeckGenerator
    {
        public ImmutableList<DbCard> db;
        public ImmutableList<DeckItem> mItems;

        public DeckGenerator(ImmutableList<DbCard> adb)
        {
            this.db = adb;
            this.mItems = ImmutableList<DeckItem>.Empty;
        }

        public DeckGenerator(ImmutableList<DbCard> adb, ImmutableList<DeckItem> items)
        {
            this.db = adb;
            this.mItems = items;
        }

        public DeckGenerator AddRange(IEnumerable<DeckItem> cards)
        {
            return new DeckGenerator(this.db, this.mItems.AddRange(cards));
        }

        public DeckGenerator Choose(int num, Closure sel)
        {
            // The Lua selector is called for every database card, and the first num matches in
            // database order are taken rather than a random pick.
            var sel_pool = db.Where(c => sel.Call(c).Boolean).ToList();

            var res = sel_pool.Take(num).Select(db => new DeckItem(db)).ToList();
            return AddRange(res);
        }

        public DeckGenerator Add(int num, string card)
        {
            // Matches either the name or the string id, and stores the string id with the
            // requested count.
            var dbcard = db.FirstOrDefault(c => c.name == card || c.stringId == card);
            if (dbcard == null)
            {
                throw new ArgumentException(card + " not found");
            }

            return AddRange(new DeckItem[] { new DeckItem(dbcard.stringId, num) });
        }

        static IEnumerable<String> ExpandDeckItem(DeckItem it)
        {
            for (int i = 0; i < it.Count; i++)
            {
                yield return it.Name;
            }
        }

        public DeckGenerator Shuffle()
        {
            var rand = new System.Random();

            // Expands counts into one entry per copy, shuffles them, then gives each copy its own
            // item; A×2 and B×1 become three single items, such as B, A, A.
            var items = Helpers
                .ShuffleList(mItems.SelectMany(ExpandDeckItem).ToList(), n => rand.Next(n))
                .Select(s => new DeckItem(s, 1))
                .ToImmutableList();

            return new DeckGenerator(this.db, items);
        }

        public Deck ToDeck()
        {
            var d = new Deck();
            foreach (var item in mItems)
                d.AddItem(item);
            return d;
        }
    }

    public class LoopScript
    {
        public LoopScript()
        {
        }

        public LoopEncounter Encounter(Dictionary<string, object> encData)
        {
            return new LoopEncounter(new EncounterScript(encData));
        }
    }

    public class LoopReturn
    {
    }

    public class LoopEncounter : LoopReturn
    {
        public LoopEncounter(EncounterScript script)
        {
            this.Script = script;
        }

        public EncounterScript Script { get; set; }
    }
}
