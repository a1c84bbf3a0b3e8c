// Services: local notifications on pause and analytics to the log.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ServicesTests
{
	static void Pause(bool pause)
	{
		// SendMessage calls OnApplicationPause on the components of the App's game object, which
		// stands in for the platform pausing (true) or resuming (false) the app.
		App.Instance.gameObject.SendMessage("OnApplicationPause", pause);
	}

	// Runs the action with the log captured; the log is printed as well.
	public static string CaptureLog(Action action)
	{
		// Console.Out is swapped for a StringWriter and put back in the finally block, so a
		// throwing action never leaves later output redirected.
		TextWriter previous = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(previous);
			// The captured text is written to the restored writer too, so it still shows in the
			// test output.
			Console.Write(log.ToString());
		}
		return log.ToString();
	}

	static int Pending()
	{
		// Only notifications that have not fired yet count, so old entries in the list do not make
		// the count non-zero.
		return ANotificationManager.Notifications.Count(n => n.FireTime > DateTime.Now);
	}

	[Fact]
	public void PauseSchedulesDailyBonusReminderAndResumeCancelsIt()
	{
		GameHarness.Boot();

		Pause(true);

		ANotificationManager.Notification reminder = ANotificationManager.Notifications.Last();
		Assert.StartsWith("New daily bonus available!", reminder.Message);
		// Adding one second accepts any fire time from 16:59:59 up to before 17:59:59; for
		// example, 16:59:59 plus 1 s is 17:00:00, hour 17.
		Assert.Equal(17, reminder.FireTime.AddSeconds(1).Hour);
		Assert.True(reminder.FireTime > DateTime.Now && reminder.FireTime < DateTime.Now.AddDays(1));

		Pause(false);
		Assert.Equal(0, Pending());
	}

	[Fact]
	public void NoRemindersWhenNotificationsAreOffInSettings()
	{
		GameHarness.Boot();
		Singleton.Settings.Notifications = false;

		Pause(true);

		Assert.Equal(0, Pending());
	}

	[Fact]
	public void PauseAndResumeLogSessionEventsToFlurryAndKontagent()
	{
		GameHarness.Boot();

		string log = CaptureLog(() => { Pause(true); Pause(false); });

		// The closing brace is left out, so parameters after PlayerLevel may follow.
		Assert.Contains("[Flurry] event GAME_STOP {PlayerLevel=1", log);
		Assert.Contains("[Flurry] session end", log);
		Assert.Contains("[Kontagent] session stop", log);
		Assert.Contains("[Flurry] event GAME_START", log);
	}

	[Fact]
	public void CachedAnalyticsEventsReachTheLogOnlyWhenFlushed()
	{
		GameHarness.Boot();
		// Flushing as many events as are cached empties the cache left by the boot, so the later
		// count is exactly the two cached here.
		GameAnalytics.FlushCachedEvents(GameAnalytics.NumCachedEvents);

		string log = CaptureLog(() =>
		{
			GameAnalytics.CacheLogAutofireWrongUsage(1);
			GameAnalytics.CacheLogAmmoCrateFound(Mission.Type.GetItems, 3, 1);
			// Without the flush flag, 30 frames leave both events cached and out of the log.
			Engine.RunFrames(30);
		});
		Assert.DoesNotContain("AUTOFIRE_IS_UNCLEAR", log);
		Assert.Equal(2, GameAnalytics.NumCachedEvents);

		log = CaptureLog(() =>
		{
			App.Instance.FlushCachedAnalytics = true;
			Engine.RunFrames(20);
		});
		Assert.Contains("[Flurry] event AUTOFIRE_IS_UNCLEAR {Always=1, PlayerLevel=1}", log);
		// After 20 flushing frames only the first cached event has reached the log.
		Assert.DoesNotContain("MISSION_AMMO_CRATE_FOUND", log);

		// Clearing the flag is the step that writes the remaining event.
		log = CaptureLog(() => App.Instance.FlushCachedAnalytics = false);
		Assert.Contains("[Flurry] event MISSION_AMMO_CRATE_FOUND {MissionType=GetItems, MissionID=3", log);
		Assert.Equal(0, GameAnalytics.NumCachedEvents);
	}
}
