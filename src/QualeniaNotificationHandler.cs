using System;
using UnityEngine;

/// <summary>
/// A screen's claim on notifications: a handler that takes a notification stops it from being
/// shown as an alert, and one that takes a click on an alert stops the default click.
/// </summary>
public class QualeniaNotificationHandler : MonoBehaviour
{
    /// <summary>
    /// Set by code that owns the screen's notifications (e.g. the draft's net controller).
    /// </summary>
    public Func<QualeniaNotification, bool> ReceiveHandler;

    public virtual bool ReceiveNotification(QualeniaNotification notification)
    {
        return ReceiveHandler != null && ReceiveHandler(notification);
    }

    public virtual bool ClickNotification(QualeniaNotification notification)
    {
        return false;
    }
}
