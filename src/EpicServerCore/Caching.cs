using System;
using System.Collections.Generic;

namespace EpicServerCore
{
    /// <summary>
    /// Settings values read once at start-up, each under its key with its default.
    /// </summary>
    public class Caching
    {
        public enum KeyIndex
        {
            deckNameMaxLength,
            darkDraftTimer1,
            darkDraftTimer2
        }

        public static readonly Caching globalCaching = new Caching();

        private readonly Dictionary<KeyIndex, object> _values = new Dictionary<KeyIndex, object>
        {
            { KeyIndex.deckNameMaxLength, 30 },
            { KeyIndex.darkDraftTimer1, 60f },
            { KeyIndex.darkDraftTimer2, 30f }
        };

        public T get<T>(KeyIndex key)
        {
            return (T)Convert.ChangeType(_values[key], typeof(T));
        }
    }
}
