using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Random choices that leave their input untouched: the result is handed to a callback.
/// </summary>
public class ImmutableRandom
{
    private readonly Random _random;

    public ImmutableRandom()
    {
        _random = new Random(UnityEngine.Random.Range(int.MinValue, int.MaxValue));
    }

    /// <summary>
    /// Calls back at once with a shuffled copy of items.
    /// </summary>
    public void Shuffle<T>(IEnumerable<T> items, Action<IEnumerable<T>> result)
    {
        var copy = items.ToList();
        for (int i = copy.Count - 1; i > 0; i--)
        {
            int j = _random.Next(i + 1);
            var t = copy[i];
            copy[i] = copy[j];
            copy[j] = t;
        }
        result(copy);
    }
}
