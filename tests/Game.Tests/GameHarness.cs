// Starts the game the way the program does: a fresh engine, a persistent folder of the test's own, scene _Start
// from the host, and frames until Boot has handed over to the first level change.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class GameHarness
{
	public static string Folder;

	public static void Fresh()
	{
		Engine.Reset();
		Folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Engine.PersistentDataPath = Path.Combine(Folder, "persistent");
		Engine.TemporaryCachePath = Path.Combine(Folder, "cache");
	}

	public static void Boot()
	{
		Fresh();
		Restart();
	}

	// Starts the program again on the same persistent folder, as a second launch does.
	public static void Restart()
	{
		Engine.Reset();
		StartScene.Register();
		Application.LoadLevel(StartScene.Name);
		Assert.True(RunUntil(() => Singleton.Exists() && Singleton.Loader.LevelToLoad != null, 900), "boot did not reach the first level change");
	}

	public static bool RunUntil(Func<bool> done, int maxFrames)
	{
		for (int i = 0; i < maxFrames && !done(); i++)
		{
			Engine.RunFrames(1);
		}
		return done();
	}
}
