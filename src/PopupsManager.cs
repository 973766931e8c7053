/*
 * Shows and closes popups that live as children of this object, looked up by GameObject name.
 * Awake collects every child PopupBase, including inactive ones, and lookups copy a match into a
 * name-keyed cache on first use. Open popups are tracked by name in a list. A popup asked to show
 * while an open blocker exists waits in a FIFO queue. Each close calls CheckForQueue, which shows
 * the next waiting popup or hides the shared background once nothing is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.belvaro;
using UnityEngine;
using qualenia.Functional;

public class PopupsManager : MonoBehaviour
{
    public QualeniaLog Logger = QualeniaLogger.GetLog("UI");

    public GameObject background;

    private PopupBase[] _basePopups;
    
    private Dictionary<string, PopupBase> _activePopupsList;

    private List<string> _openedPopupsList;
    private Queue<PopupBase> _popupsQueue;

    /// <summary>
    /// Counts popups shown and not yet closed, silent ones included.
    /// </summary>
    public int openedPopups => _openedPopupsList.Count;

    public bool IsPopupOpened(string name)
    {
        if (_openedPopupsList != null && _openedPopupsList.Contains(name))
        {
            return true;
        }
        return false;
    }
    
    public PopupBase GetOpenedPopupObject(string name)
    {
        if (!IsPopupOpened(name))
        {
            return null;
        }

        if (_activePopupsList == null || !_activePopupsList.ContainsKey(name))
        {
            return null;
        }

        return _activePopupsList[name];
    }

    public void AddToQueue(PopupBase o)
    {
        // With nothing open no blocker can be open either, so the popup shows at once; otherwise
        // it waits even when no blocker is open.
        if (openedPopups < 1)
        {
            Show(o);
        }
        else
        {
            _popupsQueue.Enqueue(o);
        }
    }

    /**
     * @param silentMode - don't display, just create an object in memory. InitPopup() is still called.
     */
    public void Show(string name, bool ignoreOpenTest = false, bool allowSound = true, bool silentMode = false)
    {
        Show(GetPopup(name), ignoreOpenTest, allowSound, silentMode);
    }

    public void Show(PopupBase o, bool ignoreOpenTest = false, bool allowSound = true, bool silentMode = false)
    {
        if (!ignoreOpenTest && IsBlockerOpened())
        {
            Logger.LogWarning("new popup [" + o.name + "] is not allowed! this.openedDialogs = " + openedPopups);
            AddToQueue(o);
            return;
        }

        if (allowSound)
        {
        }

        // Removing before adding keeps one entry per name and moves a re-shown popup to the end of
        // the list.
        if (_openedPopupsList.Contains(o.name))
        {
            _openedPopupsList.Remove(o.name);
        }

        _openedPopupsList.Add(o.name);
        o.popupsManager = this;
        o.gameObject.SetActive(true);
        o.InitPopup();

        // Silent mode keeps the popup initialised but invisible and not clickable, and hides the
        // background.
        o.canvasGroup.alpha = silentMode ? 0 : 1;
        o.canvasGroup.interactable = !silentMode;
        o.canvasGroup.blocksRaycasts = !silentMode;

        if (background != null)
        {
            background.SetActive(!silentMode);
        }
    }

    public void Close(PopupBase o, bool allowSound = true)
    {
        if (allowSound)
        {
        }

        if (_openedPopupsList.Contains(o.gameObject.name))
        {
            _openedPopupsList.Remove(o.gameObject.name);
        }

        o.PopupClosed();

        CheckForQueue();
    }

    public void CloseImmediately(PopupBase o)
    {
        if (_openedPopupsList.Contains(o.gameObject.name))
        {
            _openedPopupsList.Remove(o.gameObject.name);
        }

        o.PopupClosed();

        CheckForQueue();
    }

    public void CloseAllOpenedPopups()
    {
        // Closes every open popup present in the cache, then replaces the list, so the loop walks
        // the names that were open when it began.
        for (int i = 0; i < _openedPopupsList.Count; i++)
        {
            if (_activePopupsList != null && _activePopupsList.ContainsKey(_openedPopupsList[i]))
            {
                _activePopupsList[_openedPopupsList[i]].PopupClosed();
            }
        }
            
        _openedPopupsList = new List<string>();
        
        CheckForQueue();
    }

    [Obsolete("GetPopup is deprecated, please use 'Option<PopupBase> GetPopup' instead.")]
    public PopupBase GetPopup(string name)
    {
        if (!_activePopupsList.ContainsKey(name))
        {
            AddPopup(name);
        }
        if (!_activePopupsList.ContainsKey(name))
        {
            Logger.LogWarning("Error. Popup is not found [" + name + "]");
            return null;
        }

        PopupBase popup = _activePopupsList[name];
        return popup;
    }

    public Option<T> GetPopup<T>()
    {
        // The popup's GameObject must be named after the type's last dotted segment; a type
        // printed as Ui.WwwPopup looks up "WwwPopup".
        string name = typeof(T).ToString().Split('.').ToList().Last();
        
        if (!_activePopupsList.ContainsKey(name))
        {
            AddPopup(name);
        }
        
        if (!_activePopupsList.ContainsKey(name))
        {
            Logger.LogError("Error! Popup is not found by name [" + name + "]");
            return Option.None<T>();
        }
        
        T popup;
        try
        {
            // A failed conversion is logged and reported as None rather than thrown.
            popup = (T) Convert.ChangeType(_activePopupsList[name], typeof (T));
        }
        catch (InvalidCastException)
        {
            Logger.LogError("Error! Cannot convert popup [" + name + "] to " + typeof(T));
            return Option.None<T>();
        }
            
        return Option.Return(popup);
    }

    private void CheckForQueue()
    {
        Logger.Log("[CheckForQueue] count = " + _popupsQueue.Count);

        // Only one queued popup is shown per call; the next leaves the queue when a later close
        // runs this again.
        if (_popupsQueue.Count > 0 && !IsBlockerOpened())
        {
            Show(_popupsQueue.Dequeue());
        }
        else if (openedPopups == 0 && background != null)
        {
            background.SetActive(false);
        }
    }

    private void AddPopup(string name)
    {
        for (int i = 0; i < _basePopups.Length; i++)
        {
            // The first child with a matching name wins; a missing name only logs, leaving the
            // cache without the key so callers see it absent.
            if (_basePopups[i].name == name)
            {
                _activePopupsList.Add(name, _basePopups[i]);
                return;
            }
        }

        Logger.LogWarning("Error. Popup name = '" + name + "' not found in [this.popups]");
    }

    public bool IsBlockerOpened()
    {
        // Only cached popups are checked, so a popup shown without passing through the cache never
        // counts as a blocker.
        foreach (KeyValuePair<string, PopupBase> item in _activePopupsList)
        {
            if (IsPopupOpened(item.Key))
            {
                if (item.Value.isBlocker)
                {
                    Logger.Log(" BLOCKER -> " + item.Key);
                    return true;
                }
            }
        }

        return false;
    }

    private void Awake()
    {
        _activePopupsList = new Dictionary<string, PopupBase>();
        _openedPopupsList = new List<string>();
        _popupsQueue = new Queue<PopupBase>();

        // Passing true includes inactive children, so popups can sit hidden until shown.
        _basePopups = GetComponentsInChildren<PopupBase>(true);
    }
}
