/*
 * Lazy singleton base for MonoBehaviours. The first access finds the single T in the scene. If
 * there are none or several, it creates a new persistent GameObject carrying T.
 */
using System;
using UnityEngine;
using com.belvaro;

public class SingletonAsComponent<T> :	MonoBehaviour where T : SingletonAsComponent<T>
{
    private static T __Instance = null;
    protected static SingletonAsComponent<T> _Instance
    {
        get 
        {
            if (__Instance == null)
            {
                // Use FindObjectsOfType instead of FindObjectOfType because we DO
                // actually want to fail in the case that there's a serious bootstrap
                // bug and multiple instances of a singleton get added.
                T[] objects  = FindObjectsOfType(typeof(T)) as T[];
                if (objects != null)
                {
                    // An instance found in the scene is cached as is and is not marked
                    // DontDestroyOnLoad.
                    if (objects.Length == 1)
                    {
                        __Instance = objects[0];
                        return (SingletonAsComponent<T>) __Instance;
                    }
                    else if (objects.Length > 1)
                    {
                        QualeniaLogger.LogError("You have more than one " + typeof(T).Name + " in the scene. You only need 1, it's a singleton!");
                        // Every duplicate is destroyed, and a fresh instance is then created
                        // below.
                        for (int i = 0; i<objects.Length; ++i)
                        {
                            T item = objects[i];
                            GameObject.Destroy(item.gameObject);
                        }
                    }
                }
                GameObject go = new GameObject(typeof(T).Name, new Type[]{typeof(T)});
                __Instance = go.GetComponent<T>();
                DontDestroyOnLoad (__Instance.gameObject);
            }
            return (SingletonAsComponent<T>) __Instance;
        }
        
        set 
        {
            // A value that is not a T stores null, so the next read searches again.
            __Instance = value as T; 
        }
    }
    
    private bool _alive = true;
    /// <summary>
    /// Never creates an instance: it is false before the first lookup and after the cached object
    /// is destroyed or the application quits.
    /// </summary>
    public static bool IsAlive
    {
        get
        {
            if (__Instance == null)
                return false;
            return __Instance._alive;
        }
    }
    
    private void OnDestroy()
    {
        _alive = false;
    }
    
    private void OnApplicationQuit()
    {
        _alive = false;
    }
}
