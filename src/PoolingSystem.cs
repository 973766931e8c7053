using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses instances of named prefabs: InstantiateAPS takes a free instance of the prefab of that
/// name, or makes one, and DestroyAPS hands it back, inactive, under the pool.
/// </summary>
public class PoolingSystem : MonoBehaviour
{
    public GameObject[] poolItems;

    private static PoolingSystem _instance;

    public static PoolingSystem Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<PoolingSystem>();
            }
            return _instance;
        }
    }

    private readonly Dictionary<string, Stack<GameObject>> _free = new Dictionary<string, Stack<GameObject>>();
    private readonly Dictionary<GameObject, string> _itemNames = new Dictionary<GameObject, string>();

    public GameObject InstantiateAPS(string itemName, Vector3 position, Quaternion rotation, GameObject parent)
    {
        GameObject item = null;
        if (_free.TryGetValue(itemName, out var free))
        {
            // A pooled instance destroyed meanwhile (with its parent) is skipped.
            while (item == null && free.Count > 0)
            {
                item = free.Pop();
            }
        }
        if (item == null)
        {
            var prefab = Array.Find(poolItems, p => p.name == itemName);
            item = Instantiate(prefab);
            _itemNames[item] = itemName;
        }
        item.transform.SetParent(parent.transform, false);
        item.transform.position = position;
        item.transform.rotation = rotation;
        item.SetActive(true);
        return item;
    }

    /// <summary>
    /// False for an object the pool did not make.
    /// </summary>
    public bool DestroyAPS(GameObject item)
    {
        if (!_itemNames.TryGetValue(item, out var itemName))
        {
            return false;
        }
        item.SetActive(false);
        item.transform.SetParent(transform, false);
        if (!_free.TryGetValue(itemName, out var free))
        {
            free = new Stack<GameObject>();
            _free[itemName] = free;
        }
        free.Push(item);
        return true;
    }
}
