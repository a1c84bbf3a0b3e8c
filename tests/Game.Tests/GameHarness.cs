// Starts the game the way the program does: a fresh engine, a persistent folder of the test's own, scene _Start
// from the host, and frames until Boot has handed over to the first level change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class GameHarness
{
	public static string Folder;

	public static void Fresh()
	{
		NewLaunch();
		Folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Engine.PersistentDataPath = Path.Combine(Folder, "persistent");
		Engine.TemporaryCachePath = Path.Combine(Folder, "cache");
	}

	public static void Boot()
	{
		Fresh();
		Restart();
	}

	// Starts the program again on the same persistent folder, as a second launch does: the engine and the
	// game's launch-wide statics start anew, and the given scenes are there beside _Start.
	public static void Restart(Dictionary<string, Action> scenes = null)
	{
		NewLaunch();
		StartScene.Register();
		if (scenes != null)
			RegisterScenes(scenes);
		Application.LoadLevel(StartScene.Name);
		Assert.True(RunUntil(() => Singleton.Exists() && Singleton.Loader.LevelToLoad != null, 900), "boot did not reach the first level change");
	}

	// A fresh engine, and every static of the game as a new launch has it: cleared, then set by its type's initializer.
	static void NewLaunch()
	{
		Engine.Reset();
		foreach (Type type in typeof(Loader).Assembly.GetTypes())
		{
			if (type.ContainsGenericParameters)
				continue;
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
				if (!field.IsLiteral && !field.IsInitOnly)
					field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
			if (type.TypeInitializer == null)
				continue;
			// The runtime runs a type initializer once a process; a call of its own runs it again.
			DynamicMethod rerun = new DynamicMethod("Rerun", null, Type.EmptyTypes, type.Module, true);
			ILGenerator il = rerun.GetILGenerator();
			il.Emit(OpCodes.Call, type.TypeInitializer);
			il.Emit(OpCodes.Ret);
			rerun.Invoke(null, null);
		}
	}

	// Scenes built in code, beside _Start; the next engine reset drops them.
	public static void RegisterScenes(Dictionary<string, Action> scenes)
	{
		foreach (KeyValuePair<string, Action> scene in scenes)
			Engine.RegisterScene(scene.Key, scene.Value);
	}

	public static bool RunUntil(Func<bool> done, int maxFrames)
	{
		for (int i = 0; i < maxFrames && !done(); i++)
		{
			Engine.RunFrames(1);
		}
		return done();
	}

	// A finger's press and tap on a button, as the GUI add-on hands them on.
	public static void Tap(UIButton button)
	{
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
		button.OnInput(ref ptr);
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		button.OnInput(ref ptr);
	}
}
