/*
 * Extension helpers that turn LINQ-style lookups into Exceptional or Option results and let Lua
 * closures (MoonSharp) filter options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoonSharp.Interpreter;
using qualenia.Functional;

namespace EpicServerCore {
    public static class AiScriptUtil {
        public static bool ContainsLower(this string s1, string s2) {
            return s1.ToLowerInvariant().Contains(s2.ToLowerInvariant());
        }

        /// <summary>
        /// Enumerates the whole sequence, so two or more matches fail just like zero, and the
        /// message reports the actual count.
        /// </summary>
        public static Exceptional<T> SelectSingle<T>(this IEnumerable<T> elements, Func<T, bool> predicate) {
            var list = elements.Where(predicate).ToList();
            return list.Count == 1 ? 
                new Exceptional<T>(list[0]) : 
                Exceptional<T>.Raise(new InvalidOperationException(string.Format("Expected one result, got {0}", list.Count)));
        }

        /// <summary>
        /// Stops at the first match, so extra matches are not an error here, unlike SelectSingle.
        /// </summary>
        public static Exceptional<T> SelectFirst<T>(this IEnumerable<T> elements, Func<T, bool> predicate) {
            var m = elements.FirstOrDefault(predicate);
            return m == null ? 
                Exceptional<T>.Raise(new InvalidOperationException("Expected one result, got 0")) :  
                new Exceptional<T>(m);
        }

        public static Option<T> FindFirst<T>(this IEnumerable<T> elements, Func<T, bool> predicate) {
            // Wraps FirstOrDefault, so no match (a null default) gives None.
            return Option.Some(elements.FirstOrDefault(predicate));
        }

        /// <summary>
        /// Gives the index only when exactly one element matches; e.g. matches at 2 and 5 return
        /// None as soon as index 5 is reached, and no match also gives None.
        /// </summary>
        public static Option<int> FindSingleIdx<T>(IList<T> elements, Func<T, bool> predicate) {
            int res = -1;
            for (int i = 0; i < elements.Count; i++) {
                if (predicate(elements[i])) {
                    if (res == -1) {
                        res = i;
                    } else {
                        return Option.None<int>();
                    }
                }
            }
            return res == -1 ? Option.None<int>() : Option.Some(res);
        } 

        /// <summary>
        /// The closure is called without arguments, so its verdict cannot depend on the wrapped
        /// value.
        /// </summary>
        public static Option<T> SomeIfTrue<T>(this Option<T> o, Closure f) {
            return o.Bind(m => f.Call().Boolean ? Option.Some(m) : Option.None<T>());
        }

        public static Option<T> DebugPrint<T>(this Option<T> o, string prefix) {
            Console.WriteLine(prefix + " " + o);
            return o;
        }
    }
}
