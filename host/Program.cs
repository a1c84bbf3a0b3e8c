// The start: does the Unity player's part and no more. It loads scene _Start and runs a bounded
// number of frames; the game's own code does the rest and the log is printed as it runs.
using System;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 900;
		StartScene.Register();
		Application.LoadLevel(StartScene.Name);
		Engine.RunFrames(frames);
		Console.WriteLine("Host: ran {0} frames, scene is now '{1}'", frames, Application.loadedLevelName);
		return 0;
	}
}
