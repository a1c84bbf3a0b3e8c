// Stand-in for the ANotificationManager Android local-notification plugin; nothing is shown, what is scheduled is kept.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public static class ANotificationManager
{
	public class Notification
	{
		public DateTime FireTime;
		public string Message;
	}

	private static bool _enabled;
	private static readonly List<Notification> _notifications = new List<Notification>();

	// What has been scheduled and not cleared, in scheduling order (past fire times are the "active" ones).
	public static ReadOnlyCollection<Notification> Notifications
	{
		get { return _notifications.AsReadOnly(); }
	}

	public static void Init(string legacyServerUrl)
	{
		UnityEngine.Debug.Log("[ANotificationManager] init (stand-in, nothing is shown)");
	}

	public static bool IsEnabled()
	{
		return _enabled;
	}

	public static void SetEnabled(bool enabled)
	{
		_enabled = enabled;
	}

	public static void ScheduleNotificationSecFromNow(int seconds, string message, string extra)
	{
		Notification notification = new Notification();
		notification.FireTime = DateTime.Now.AddSeconds(seconds);
		notification.Message = message;
		_notifications.Add(notification);
		UnityEngine.Debug.Log("[ANotificationManager] scheduled in " + seconds + " s: " + message);
	}

	public static void ClearScheduledNotifications()
	{
		DateTime now = DateTime.Now;
		_notifications.RemoveAll(n => n.FireTime > now);
	}

	public static void ClearActiveNotifications()
	{
		DateTime now = DateTime.Now;
		_notifications.RemoveAll(n => n.FireTime <= now);
	}
}
