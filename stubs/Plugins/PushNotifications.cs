// Stand-in for the PushNotifications plugin base (platform interface); until a platform swaps m_instance, nothing happens.
using System;
using System.Collections.Generic;
using Zenmetor.PushNotifications.Remote;

/// <summary>
/// Each virtual member's base body is empty or returns null, zero or NotificationType.None, so no
/// device token, notification or result-handler callback ever comes from GetInstance until a
/// subclass overrides these members.
/// </summary>
public abstract class PushNotifications
{
	// Swapped by name through reflection (PushNotificationsAndroidInterface.Initialize).
	private static PushNotifications m_instance = new NoPlatform();

	// Bit flags, compared and passed as int.
	public static class NotificationType
	{
		public const int None = 0;
		public const int Badge = 1;
		public const int Sound = 2;
		public const int Alert = 4;
	}

	public interface ILocalNotification
	{
		DateTime fireDate { get; set; }
		string alertBody { get; set; }
		string alertAction { get; set; }
		int applicationIconBadgeNumber { get; set; }
	}

	public interface IRemoteNotification
	{
	}

	public static PushNotifications GetInstance()
	{
		return m_instance;
	}

	protected PushNotifications()
	{
	}

	public virtual ILocalNotification CreateLocalNotification() { return null; }
	public virtual void SetUrbanAirshipCredentials(string uaKey, string uaSecret) { }
	public virtual void SetUrbanAirshipSilentTime(string start, string end) { }
	public virtual void RegisterForRemoteNotificationTypes(int notificationTypes) { }
	public virtual void UnregisterForRemoteNotifications() { }
	public virtual int GetEnabledRemoteNotificationTypes() { return NotificationType.None; }
	public virtual string GetDeviceToken() { return null; }
	public virtual string GetRegistrationError() { return null; }
	public virtual int GetLocalNotificationCount() { return 0; }
	public virtual ILocalNotification GetLocalNotification(int index) { return null; }
	public virtual ILocalNotification[] GetScheduledLocalNotifications() { return null; }
	public virtual void ScheduleLocalNotification(ILocalNotification notification) { }
	public virtual void PresentLocalNotificationNow(ILocalNotification notification) { }
	public virtual void CancelLocalNotification(ILocalNotification notification) { }
	public virtual void CancelAllLocalNotifications() { }
	public virtual void ClearLocalNotifications() { }
	public virtual int GetRemoteNotificationCount() { return 0; }
	public virtual IRemoteNotification GetRemoteNotification(int index) { return null; }
	public virtual void ClearRemoteNotifications() { }
	public virtual int GetBadgeNumber() { return 0; }
	public virtual void SetBadgeNumber(int number) { }
	public virtual void UpdateRemoteNotificationsSubscription(string server, List<string> messageTypes, bool isEnabled, EventHandler<RemoteNotificationResponseEventArgs> resultHandler) { }
	public virtual void CreateRemoteNotification(string server, string receiverToken, string messageType, string messageText, EventHandler<RemoteNotificationResponseEventArgs> resultHandler) { }

	// The instance before a platform interface is installed: no platform, every call does nothing.
	private sealed class NoPlatform : PushNotifications
	{
	}
}
