using System.Collections.Generic;
using com.belvaro;

namespace Qualenia.Core
{
    public static class ListExtensions
    {
        /// <summary>
        /// A shuffled copy of the list (Fisher-Yates); with a game random the order follows its
        /// seed, without one it is different each time.
        /// </summary>
        public static List<T> ShuffleList<T>(this List<T> list, QualeniaRandom random = null)
        {
            var rand = random ?? new QualeniaRandom();
            var result = new List<T>(list);
            for (int i = result.Count - 1; i > 0; i--)
            {
                int j = rand.Range(i + 1);
                T tmp = result[i];
                result[i] = result[j];
                result[j] = tmp;
            }
            return result;
        }

        /// <summary>
        /// Takes the first item out of the list; default when the list is empty.
        /// </summary>
        public static T FirstAndRemove<T>(this List<T> list)
        {
            if (list == null || list.Count == 0)
            {
                return default(T);
            }
            T first = list[0];
            list.RemoveAt(0);
            return first;
        }
    }
}
