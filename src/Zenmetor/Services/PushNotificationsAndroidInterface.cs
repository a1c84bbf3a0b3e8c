/*
 * Plugs an ANotificationManager-backed implementation into the global PushNotifications singleton.
 * Initialize creates the instance, which initializes ANotificationManager with the given server
 * URL, and writes it into the base class's private static m_instance by reflection, so later
 * GetInstance calls return it. Local notifications are scheduled as a number of seconds from now
 * and can only be cleared all at once. Most remote, badge and Urban Airship members do nothing, or
 * return 0 or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Timers;
using Zenmetor;
using Zenmetor.PushNotifications.Remote;

namespace Zenmetor.Services
{
    /// <summary>
    /// The constructor is private, so callers reach this class only through the base class's
    /// GetInstance after Initialize has run.
    /// </summary>
    public class PushNotificationsAndroidInterface : global::PushNotifications
    {
        private PushNotificationsAndroidInterface(string legacyServerUrl)
            : base()
        {
            ANotificationManager.Init(legacyServerUrl);
        }

        /// <summary>
        /// Static, so it reads and sets ANotificationManager's state directly, with no instance
        /// needed.
        /// </summary>
        public static bool IsEnabled
        {
            get
            {
                return ANotificationManager.IsEnabled();
            }

            set
            {
                ANotificationManager.SetEnabled(value);
            }
        }

        public static void Initialize()
        {
            Initialize(string.Empty);
        }

        public static void Initialize(string legacyServerUrl)
        {
            // invoke static construct to ensure that instance variable is created
            // then assign it to our implementation
            var prValue = global::PushNotifications.GetInstance();
            // Depends on the base class keeping a private static field with exactly the name
            // m_instance.
            var prField = typeof(global::PushNotifications).GetField("m_instance", BindingFlags.Static | BindingFlags.NonPublic);
            // Calling Initialize again builds a new instance, calls ANotificationManager.Init
            // again, and replaces the previous instance.
            prField.SetValue(null, new PushNotificationsAndroidInterface(legacyServerUrl));
        }

        //---------------------- From PushNotificationsInterface

        public override global::PushNotifications.ILocalNotification CreateLocalNotification()
        {
            // Returns the nested property bag; only its fireDate and alertBody are read by the
            // scheduling methods here.
            return new PushNotificationsAndroidInterface.LocalNotification();
        }

        public override void SetUrbanAirshipCredentials(string uaKey, string uaSecret)
        {
        }

        public override void SetUrbanAirshipSilentTime(string start, string end)
        {
        }

        public override void RegisterForRemoteNotificationTypes(int notificationTypes)
        {
        }

        public override void UnregisterForRemoteNotifications()
        {
        }

        public override int GetEnabledRemoteNotificationTypes()
        {
            return 0;
        }

        public override string GetDeviceToken()
        {
            // The Android ID serves as the device token; GetRegistrationError always returns null.
            return AJavaTools.DeviceInfo.GetAndroidID();
        }

        public override string GetRegistrationError()
        {
            return null;
        }

        public override int GetLocalNotificationCount()
        {
            return 0;
        }

        public override global::PushNotifications.ILocalNotification GetLocalNotification(int index)
        {
            return null;
        }

        public override global::PushNotifications.ILocalNotification[] GetScheduledLocalNotifications()
        {
            return null;
        }

        public override void ScheduleLocalNotification(global::PushNotifications.ILocalNotification notification)
        {
            if (notification == null)
            {
                throw new ArgumentNullException("notification");
            }

            // fireDate is subtracted from local DateTime.Now, so it must be given in local time; a
            // past date gives a negative span.
            TimeSpan timeLeft = notification.fireDate - DateTime.Now;
            // The cast truncates toward zero: a fireDate 90.7 seconds ahead gives 90, and one 0.4
            // seconds ahead gives 0.
            int secondsFromNow = (int)timeLeft.TotalSeconds;
            ANotificationManager.ScheduleNotificationSecFromNow(secondsFromNow, notification.alertBody, string.Empty);
        }

        public override void PresentLocalNotificationNow(global::PushNotifications.ILocalNotification notification)
        {
            if (notification == null)
            {
                throw new ArgumentNullException("notification");
            }

            // Zero seconds from now stands for immediate presentation; the empty third argument
            // matches the one the scheduled path passes.
            ANotificationManager.ScheduleNotificationSecFromNow(0, notification.alertBody, string.Empty);
        }

        public override void CancelLocalNotification(global::PushNotifications.ILocalNotification notification)
        {
            // notification cannot be canceled individually
            // just cancel all of them
            ANotificationManager.ClearScheduledNotifications();
        }

        public override void CancelAllLocalNotifications()
        {
            ANotificationManager.ClearScheduledNotifications();
        }

        /// <summary>
        /// Local and remote clearing both call ClearActiveNotifications, not
        /// ClearScheduledNotifications, which the cancel methods use.
        /// </summary>
        public override void ClearLocalNotifications()
        {
            ANotificationManager.ClearActiveNotifications();
        }

        public override int GetRemoteNotificationCount()
        {
            return 0;
        }

        public override global::PushNotifications.IRemoteNotification GetRemoteNotification(int index)
        {
            return null;
        }

        public override void ClearRemoteNotifications()
        {
            ANotificationManager.ClearActiveNotifications();
        }

        public override int GetBadgeNumber()
        {
            return 0;
        }

        //---------------------- PushNotifications :: methods to support server side backend
        //---------------------- not really functional in current ANotificationManager

        public override void UpdateRemoteNotificationsSubscription(string server, List<string> messageTypes,
            bool isEnabled, EventHandler<RemoteNotificationResponseEventArgs> resultHandler)
        {
        }

        public override void CreateRemoteNotification(string server, string receiverToken,
                                                      string messageType, string messageText,
                                                      EventHandler<RemoteNotificationResponseEventArgs> resultHandler)
        {
        }

        //---------------------- methods only available in iOS plugin

        public override void SetBadgeNumber(int number)
        {
        }

        // implements an interface that handles explicit initializations from client code
        // should not be confused with actual PushNotification s that are tracked by the
        // notification manager
        private class LocalNotification : global::PushNotifications.ILocalNotification
        {
            /// <summary>
            /// fireDate is the only timing field used; this class never reads timeZone.
            /// </summary>
            public DateTime fireDate { get; set; }

            public string timeZone { get; set; }

            public string alertBody { get; set; }

            public string alertAction { get; set; }

            public bool hasAction { get; set; }

            public string alertLaunchImage { get; set; }

            public int applicationIconBadgeNumber { get; set; }

            public string soundName { get; set; }

            public IDictionary userInfo { get; set; }


            /// <summary>
            /// Gives the alert text, which is null when alertBody was never set.
            /// </summary>
            public override string ToString()
            {
                return this.alertBody;
            }
        }
    }
}
