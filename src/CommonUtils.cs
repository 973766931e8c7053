using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Small helpers shared by the screens and the data loaders.
/// </summary>
public static class CommonUtils
{
    /// <summary>
    /// Shuffles the list in place with the engine's random and returns it.
    /// </summary>
    public static IList ShuffleList(IList list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            object tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
        return list;
    }

    public static string FirstLetterToUpper(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        return char.ToUpperInvariant(text[0]) + text.Substring(1);
    }

    public static float RealClamp(float value, float min, float max)
    {
        return value < min ? min : value > max ? max : value;
    }

    public static bool IsBetween(float value, float min, float max, bool inclusive)
    {
        return inclusive ? value >= min && value <= max : value > min && value < max;
    }

    /// <summary>
    /// The items other than the given one.
    /// </summary>
    public static IEnumerable<T> Without<T>(this IEnumerable<T> items, T item)
    {
        return items.Where(i => !EqualityComparer<T>.Default.Equals(i, item));
    }
}
