using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads assets by bundle and name. Asset bundles are not shipped: an asset is taken from
/// Resources at "bundle/name" when it is there, else a blank placeholder of the asked type is
/// given (a blank texture; an empty, inactive object for a prefab).
/// </summary>
public class BundleManager
{
    private static BundleManager _instance;

    public static BundleManager Instance
    {
        get { return _instance ?? (_instance = new BundleManager()); }
    }

    private readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

    public T LoadAsset<T>(string bundleName, string assetName) where T : Object
    {
        string key = bundleName + "/" + assetName;
        Object asset;
        if (_loaded.TryGetValue(key, out asset) && asset != null && asset is T)
        {
            return (T)asset;
        }

        asset = Resources.Load<T>(key) ?? Blank<T>(assetName);
        _loaded[key] = asset;
        return asset as T;
    }

    private static Object Blank<T>(string name) where T : Object
    {
        if (typeof(T) == typeof(GameObject))
        {
            var go = new GameObject(name);
            go.SetActive(false);
            Object.DontDestroyOnLoad(go);
            return go;
        }
        if (typeof(T).IsAssignableFrom(typeof(Texture2D)))
        {
            return new Texture2D(1, 1) { name = name };
        }
        return null;
    }
}
