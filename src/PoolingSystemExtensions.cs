using UnityEngine;

public static class PoolingSystemExtensions
{
    /// <summary>
    /// Hands a pooled object back to the pool; any other object is destroyed.
    /// </summary>
    public static void DestroyAPS(this GameObject item)
    {
        if (PoolingSystem.Instance == null || !PoolingSystem.Instance.DestroyAPS(item))
        {
            Object.Destroy(item);
        }
    }
}
