/*
 * Exposes flags for notifications and their sound, vibration and light, and registers a GameObject
 * as the destination.
 */
using UnityEngine;

public interface IGcmManager
{
	bool NotificationSound { get; set; }
	bool NotificationVibrate { get; set; }
	bool NotificationLight { get; set; }
	bool Notification { get; set; }
	void Register(GameObject dest);
}
