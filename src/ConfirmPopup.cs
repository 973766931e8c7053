/*
 * Shows a confirmation text and, on an "ok" or "cancel" action, runs the matching optional
 * callback and then hides. Init stores the callbacks, restores the position captured in Awake, and
 * sets the text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmPopup : PopupBase
{
    public Button      buttonOk;
    public Button      buttonCancel;
    public TextMeshProUGUI description;

    private Component _component;
    private Action    _confirmAction;
    private Action    _cancelAction;

    private Vector3 _basePosition;

    private void Awake()
    {
        // Captured once so every InitPopup can reset any later movement.
        _basePosition = transform.localPosition;
    }

    public override void InitPopup()
    {
        transform.localPosition = _basePosition;
    }

    public void Init(Component component, string description, Action confirmAction = null, Action cancelAction = null)
    {
        _component    = component;
        _confirmAction = confirmAction;
        _cancelAction = cancelAction;

        InitPopup();

        this.description.text = description;
    }

    public override void DoAction(string actionType = "")
    {
        // Comparison lowercases the input, so "OK" or "Cancel" also match; each callback runs
        // before hiding.
        if (actionType.ToLower() == "cancel")
        {
            _cancelAction?.Invoke();
            HideInstantly();
        }
        else if (actionType.ToLower() == "ok")
        {
            _confirmAction?.Invoke();
            HideInstantly();
        }
        else
        {
            // Unrecognized strings only log and leave the popup open.
            Battleboard.Instance.Logger.LogWarning($"[ConfirmPopup] [DoAction] actionType '{actionType}' is not recognized");
        }
    }
}
