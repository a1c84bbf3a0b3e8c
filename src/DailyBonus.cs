using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The daily bonus streak: the consecutive calendar days the game was played and when the last
/// bonus was given, kept in its own file in the persistent data folder.
/// </summary>
public static class DailyBonus
{
	public class Days
	{
		public DateTime StreakStart = DateTime.MinValue;
		public DateTime LastDay = DateTime.MinValue;
		public DateTime LastRewarded = DateTime.MinValue;
	}

	private const string FileName = "DailyBonus.xml";

	private static Days _days = new Days();

	private static string FilePath
	{
		get { return Path.Combine(StorageManager.PersistentDataPath, FileName); }
	}

	// Counts today as a played day: the streak goes on from yesterday, or starts again today.
	public static void Init()
	{
		_days = new Days();
		try
		{
			if (File.Exists(FilePath))
			{
				_days = (Days)StorageManager.ReadXmlFromLocation(FilePath, typeof(Days));
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning("DailyBonus: unreadable " + FileName + ", starting a new streak: " + e.Message);
			_days = new Days();
		}
		DateTime today = DateTime.Now.Date;
		if (_days.LastDay != today)
		{
			if (_days.LastDay != today.AddDays(-1))
			{
				_days.StreakStart = today;
			}
			_days.LastDay = today;
			StorageManager.WriteXmlToLocation(FilePath, FilePath, _days);
		}
	}

	// Days in a row up to today; 0 once a day has been missed.
	public static int GetTotalConsecutiveDays()
	{
		if (_days.LastDay < DateTime.Now.Date.AddDays(-1))
		{
			return 0;
		}
		return (_days.LastDay - _days.StreakStart).Days + 1;
	}

	// Days of the streak after the last bonus given.
	public static int GetUnclaimedConsecutiveDays()
	{
		int total = GetTotalConsecutiveDays();
		if (total > 0 && _days.LastRewarded.Date >= _days.StreakStart)
		{
			return (_days.LastDay - _days.LastRewarded.Date).Days;
		}
		return total;
	}

	// Records today's bonus as given.
	public static void SetRewarded()
	{
		_days.LastRewarded = DateTime.Now;
		StorageManager.WriteXmlToLocation(FilePath, FilePath, _days);
	}

	public static DateTime GetLastRewardedLocalTime()
	{
		return _days.LastRewarded;
	}
}
