/*
 * Base for UI behaviours, carrying a canvas group, enable and disable events, a logger and a click
 * gate flag.
 */
using System;
using com.belvaro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIBase : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public UnityEvent OnPpEnable;
    public UnityEvent OnPpDisable;

    public QualeniaLog Logger = QualeniaLogger.GetLog("UI");
    
    [HideInInspector] public bool clickAllowed;

    private BaseUIController _UIController;

    protected BaseUIController UIController
    {
        get
        {
            // Searches the scene only while the cache is null and throws when no controller
            // exists, so callers get a usable controller or an exception.
            if (_UIController == null)
            {
                _UIController = FindObjectOfType<BaseUIController>();
            }

            if (_UIController == null)
            {
                throw new Exception("Component is not found on scene. BaseUIController is required.");
            }

            return _UIController;
        }
    }
}
