using UnityEngine;

/// <summary>
/// Shows one instance of a prefab under this object (a highlight, a glow) and can spawn copies.
/// </summary>
public class PrefabManager : MonoBehaviour
{
    public GameObject prefab;

    private GameObject _instance;

    /// <summary>
    /// Shows the given prefab instead of the current one; null removes it.
    /// </summary>
    public void SetPrefab(GameObject newPrefab)
    {
        if (newPrefab == prefab && _instance != null) return;
        Destroy();
        prefab = newPrefab;
        if (prefab != null)
        {
            _instance = Instantiate();
        }
    }

    public void Destroy()
    {
        if (_instance != null)
        {
            Object.Destroy(_instance);
        }
        _instance = null;
    }

    /// <summary>
    /// A new copy of the prefab under this object.
    /// </summary>
    public GameObject Instantiate()
    {
        var go = Object.Instantiate(prefab, transform, false);
        go.SetActive(true);
        return go;
    }
}
