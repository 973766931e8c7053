using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the older screens' controllers: the screen's popups, the screen stack and the arguments
/// the screen was pushed with.
/// </summary>
public class BaseUIController : MonoBehaviour
{
    public PopupsManager popups;
    public UiNavManager navManager;

    private Hashtable _args;

    /// <summary>
    /// Read from the screen stack on first use; empty when the screen was shown without arguments.
    /// </summary>
    public Hashtable Args
    {
        get
        {
            if (_args == null)
            {
                _args = navManager.GetArgs(gameObject.scene.name) ?? new Hashtable();
            }
            return _args;
        }
    }

    public string GetStringArg(string key, string defaultValue = null)
    {
        return Args.ContainsKey(key) && Args[key] != null ? Args[key].ToString() : defaultValue;
    }

    public void ResetArgs(Hashtable args)
    {
        _args = args;
    }

    public void PopScreen()
    {
        navManager.PopScreen();
    }

    public virtual void BackClick()
    {
        PopScreen();
    }

    public virtual void SwitchUIStatus(bool status)
    {
    }

    /// <summary>
    /// The Android back key goes back a screen.
    /// </summary>
    public virtual void Update()
    {
        if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
        {
            BackClick();
        }
    }
}
