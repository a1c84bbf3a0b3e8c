// Scene _Start, built in code as the Unity player would load it: a GameObject with Boot and the four
// objects Boot's fields point at (engine scenes are not written).
using UnityEngine;

public static class StartScene
{
	public const string Name = "_Start";

	public static void Register()
	{
		Engine.RegisterScene(Name, Build);
	}

	public static void Build()
	{
		GameObject root = new GameObject("Boot");
		root.SetActive(false);
		Boot boot = root.AddComponent<Boot>();
		boot.DebugText = Child(root, "DebugText").AddComponent<SpriteText>();
		boot.BootMeter = Child(root, "BootMeter").AddComponent<UIProgressBar>();
		boot.Background = Child(root, "Background").AddComponent<UISingleSprite>();
		boot.UICamera = Child(root, "UICamera").AddComponent<Camera>();
		root.SetActive(true);
	}

	private static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}
}
