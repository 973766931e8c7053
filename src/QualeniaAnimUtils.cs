using System.Linq;
using UnityEngine;

public static class QualeniaAnimUtils
{
    /// <summary>
    /// Components of type T on the children of o (inactive ones included), not on o itself.
    /// </summary>
    public static T[] GetChildren<T>(GameObject o) where T : Component
    {
        return o.GetComponentsInChildren<T>(true).Where(c => c.gameObject != o).ToArray();
    }
}
