// A mission level reached the game's own way: a saved game started again, scene Loading to the city map, the
// location's briefing Start, Loader and scene Loading again, then the level scene, whose AutoLoader runs Scene.Init.
// The engine scenes (Loading, CityMap, the level) are built here as their plain objects; all else comes from Assets/.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public static class Level
{
	// Plays the mission at the location with the player at the given level: route fills the level's Mission
	// object (and may add other scene objects); prepare runs on the saved game before the program starts again.
	public static Mission Play(string location, int playerLevel, Action<GameObject> route, Action prepare = null)
	{
		GameHarness.Boot();
		Singleton.Tutorial.Finish();
		while (Singleton.PlayerData.Level < playerLevel)
			Singleton.PlayerData.XP = Singleton.PlayerData.NextLevelXP;
		if (prepare != null)
			prepare();
		Singleton.PlayerData.ForceSave();
		Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		scenes["Loading"] = BuildLoadingScene;
		scenes["CityMap"] = BuildCityMapScene;
		GameHarness.Restart(scenes);
		EndLoading();

		MapLocation spot = Array.Find(MapNarrative.Instance.GetComponentsInChildren<MapLocation>(), l => l.name == location);
		Mission mission = null;
		Engine.RegisterScene(spot.MissionData.Scene, () => mission = BuildLevelScene(route));
		GameHarness.Tap(spot.Button.GetComponent<UIButton>());
		GameHarness.Tap(Util.FindObjectOfType<MissionInfoPopup>().StartButton);
		EndLoading();
		Assert.Same(mission, Scene.Mission);
		return mission;
	}

	// Runs the job with the log captured, and fails if the game logged an exception.
	public static void NoExceptionLogged(Action job)
	{
		Assert.DoesNotContain("Exception: ", ServicesTests.CaptureLog(job));
	}

	// Runs the level change that Loader started, then taps the loading screen away.
	public static void EndLoading()
	{
		Assert.True(GameHarness.RunUntil(() => Singleton.Loader.LevelToLoad == null, 300), "the level was not loaded");
		TapLoadingScreen();
		Assert.True(GameHarness.RunUntil(() => !Singleton.UI.Fader.IsFading(), 300));
	}

	// The tap that dismisses the loading screen once the level is in.
	public static void TapLoadingScreen()
	{
		Engine.RunFrames(6);
		Util.FindObjectOfType<Loading>().AllInputDelegate(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
		Engine.RunFrames(2);
	}

	// Scene "Loading" as the Unity scene holds it: the Loading component and the sprites and texts it fills.
	public static void BuildLoadingScene()
	{
		GameObject root = new GameObject("Loading");
		root.SetActive(false);
		Loading loading = root.AddComponent<Loading>();
		loading.ImageLeftTextureName = "loading_back_1";
		loading.ImageRightTextureName = "loading_back_r";
		loading.ImageLeft = Child<UISingleSprite>(root, "ImageLeft");
		loading.ImageRight = Child<UISingleSprite>(root, "ImageRight");
		loading.ImageConsumable = Child<UISingleSprite>(root, "ImageConsumable");
		loading.ImageLeftArrow = Child<UISingleSprite>(root, "ImageLeftArrow");
		loading.ImageRightArrow = Child<UISingleSprite>(root, "ImageRightArrow");
		loading.ImageCharacter = Child<UISingleSprite>(root, "ImageCharacter");
		loading.ImageLoadingLogo1 = Child<UISingleSprite>(root, "ImageLoadingLogo1");
		loading.ImageLoadingLogo2 = Child<UISingleSprite>(root, "ImageLoadingLogo2");
		loading.ImageLoadingGlow = Child<UISingleSprite>(root, "ImageLoadingGlow");
		loading.TipLabel = Child<SpriteText>(root, "TipLabel");
		loading.RedHeader = Child<SpriteText>(root, "RedHeader");
		loading.RedText = Child<SpriteText>(root, "RedText");
		loading.WhiteHeader = Child<SpriteText>(root, "WhiteHeader");
		loading.WhiteText = Child<SpriteText>(root, "WhiteText");
		loading.LoadingText = Child<SpriteText>(root, "LoadingText");
		loading.StoryProgressText = Child<SpriteText>(root, "StoryProgressText");
		loading.StoryProgressTitle = Child<SpriteText>(root, "StoryProgressTitle");
		root.SetActive(true);
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject child = Node(parent, name);
		child.AddComponent<UIAlign>();
		return child.AddComponent<T>();
	}

	// Scene "CityMap": the object that puts up the map window.
	public static void BuildCityMapScene()
	{
		new GameObject("MapScene").AddComponent<MapScene>().MapWindowPrefab = Resources.Load("MapWindow") as GameObject;
	}

	// A further part of the level, loaded by name from the part before it, is built as its scene holds it.
	public static void RegisterPart(string scene, Action<GameObject> route)
	{
		Engine.RegisterScene(scene, () => BuildLevelScene(route));
	}

	// A level scene: the AutoLoader (first, as it starts the scene before the level's other scripts), the main
	// camera with its post effects, the ground, the Mission tree with its [Init] node holding the path and the Player, and the
	// route ($Scene and the Hud are Loader's, made before the level loads).
	public static Mission BuildLevelScene(Action<GameObject> route)
	{
		new GameObject("AutoLoader").AddComponent<AutoLoader>();
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioListener>();
		camera.AddComponent<AudioLowPassFilter>();
		camera.AddComponent<ChromaticAberrationWithVignetting>();
		camera.AddComponent<LowHealth>();
		camera.AddComponent<MobileBloom>();
		camera.AddComponent<PostEffectManager>();
		camera.AddComponent<MiniZombieCamera>();
		BoxCollider ground = new GameObject("Ground").AddComponent<BoxCollider>();
		ground.size = new Vector3(200f, 1f, 200f);
		ground.center = new Vector3(0f, -0.5f, 0f);
		GameObject missionGo = new GameObject("Mission");
		Mission mission = missionGo.AddComponent<Mission>();
		GameObject init = Node(missionGo, "0) Start [Init]");
		GameObject path = Node(init, "Path");
		path.AddComponent<Path_>();
		Node(path, "P1");
		Node(path, "P2").transform.position = new Vector3(0f, 0f, 20f);
		BuildPlayer(init);
		route(missionGo);
		return mission;
	}

	// The player as the level holds it: controller on layer Hitable, standing on its feet, animation with its bones (hip,
	// spine, thighs, and the hands at chest height with the dummies that weapon models attach to), inventory, weapon holder,
	// and the ground and foot triggers on layer Ignore Raycast, the ground's kinematic body giving their footsteps.
	static void BuildPlayer(GameObject init)
	{
		GameObject go = Node(init, "Player");
		go.tag = "Player";
		go.layer = 9;
		GameObject hip = Node(go, "Bip01hip_Bone");
		GameObject chest = Node(Node(hip, "Bip01spine_Bone"), "Bip01chest_Bone");
		Node(hip, "Bip01L_thigh_Bone");
		Node(hip, "Bip01R_thigh_Bone");
		foreach (string side in new[] { "R", "L" })
		{
			GameObject hand = Node(chest, "Bip01" + side + "_hand_Bone");
			Node(hand, side == "R" ? "weapon1" : "weapon2");
			Node(hand, side == "R" ? "magazine1" : "magazine2");
			hand.transform.localPosition = new Vector3(side == "R" ? 0.2f : -0.2f, 0.2f, 0.3f);
		}
		hip.transform.localPosition = new Vector3(0f, 1f, 0f);
		CharacterController body = go.AddComponent<CharacterController>();
		body.center = new Vector3(0f, 0.9f, 0f);
		body.height = 1.8f;
		go.AddComponent<Animation>();
		go.AddComponent<HumanInventory>();
		go.AddComponent<HumanWeapon>();
		go.AddComponent<HumanAnimation>();
		Player player = go.AddComponent<Player>();
		player.PainSound = new string[0];
		player.DeathSound = new string[0];
		player.groundTrigger = Node(go, "Ground");
		player.leftFootCollider = Node(go, "FootL");
		player.rightFootCollider = Node(go, "FootR");
		foreach (GameObject trigger in new[] { player.groundTrigger, player.leftFootCollider, player.rightFootCollider })
		{
			trigger.layer = 2;
			trigger.AddComponent<SphereCollider>().isTrigger = true;
		}
		player.groundTrigger.AddComponent<Rigidbody>().isKinematic = true;
		PlayerGround ground = player.groundTrigger.AddComponent<PlayerGround>();
		ground.LeftFoot = player.leftFootCollider.collider;
		ground.RightFoot = player.rightFootCollider.collider;
	}

	public static GameObject Node(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	// A character of the game's own placed in the level, as a level scene holds its prefab instances.
	public static GameObject Place(string name, GameObject parent, Vector3 position, Vector3 facing)
	{
		GameObject go = Util.RemoveClonePostfix((GameObject)UnityEngine.Object.Instantiate(Resources.Load(name), position, Quaternion.LookRotation(facing)));
		go.transform.parent = parent.transform;
		return go;
	}

	// A task that waits for the player's action, as the tutorial-style levels use.
	public static GameObject WaitTask(GameObject parent, string name, WaitForAction.Type action)
	{
		GameObject node = Node(parent, name);
		node.AddComponent<Task>().type = Task.Type.WaitForAction;
		Node(node, "Wait").AddComponent<WaitForAction>().action = action;
		return node;
	}

	// A finger put on (or lifted from) one of the HUD's sticks.
	public static void Hold(StickScript stick, bool down = true)
	{
		POINTER_INFO ptr = new POINTER_INFO { evt = down ? POINTER_INFO.INPUT_EVENT.PRESS : POINTER_INFO.INPUT_EVENT.RELEASE };
		stick.GetComponent<UIButton>().OnInput(ref ptr);
	}

	// The finger on the left stick pushes toward the point, as the camera sees it.
	public static bool Walk(Vector3 point)
	{
		Transform view = Scene.MainCamera.transform;
		Vector3 to = point - Scene.Player.transform.position;
		Vector3 ahead = Ahead();
		StickScript stick = Singleton.UI.Hud._leftStick;
		Hold(stick);
		Vector2 push = new Vector2(Vector3.Dot(to, view.right), Vector3.Dot(to, ahead)).normalized * stick.Radius;
		POINTER_INFO ptr = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.DRAG, ray = new Ray(new Vector3(push.x, push.y, 0f), Vector3.forward) };
		stick.GetComponent<UIButton>().OnInput(ref ptr);
		return true;
	}

	// The finger on the right stick drags the view a step toward the point, by the point's offset from the crosshair on
	// the screen; the angle left before the step, in degrees.
	public static float Steer(Vector3 point)
	{
		Camera view = Scene.MainCamera;
		Vector3 local = Quaternion.Inverse(view.transform.rotation) * (point - view.transform.position);
		Vector2 onScreen = new Vector2(local.x, local.y) / (local.z * Mathf.Tan(view.fieldOfView * 0.5f * Mathf.Deg2Rad));
		POINTER_INFO ptr = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.DRAG, inputDelta = onScreen * 50f };
		Singleton.UI.Hud._rightStick.GetComponent<UIButton>().OnInput(ref ptr);
		return Vector3.Angle(view.transform.forward, point - view.transform.position);
	}

	// Through the scope, the finger on the right stick drags the view until the crosshair is on the point, within the
	// given angle.
	public static void AimAt(Func<Vector3> point, float within)
	{
		Hold(Singleton.UI.Hud._rightStick);
		Assert.True(GameHarness.RunUntil(() => Steer(point()) < within, 60));
		Hold(Singleton.UI.Hud._rightStick, false);
	}

	// Items bought in the shop with soft currency given for them, before the level (a sniper rifle bought is the
	// weapon in hand).
	public static void Buy(params string[] items)
	{
		Singleton.PlayerData.ChangeSoftCurrency(2000, null, "test");
		foreach (string id in items)
			((CommonShopItem)Singleton.ShopData.GetShopItem(id)).Purchase();
	}

	// A tap on a HUD button, and the frame it takes.
	public static void Tap(GameObject button)
	{
		GameHarness.Tap(button.GetComponent<UIButton>());
		Engine.RunFrames(1);
	}

	// A tap on a HUD scroll list, as the GUI add-on hands on a finger's press and tap.
	public static void TapList(UILoopedScrollList list)
	{
		list.OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS });
		list.OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
		Engine.RunFrames(1);
	}

	// The way the camera looks, flat on the ground.
	public static Vector3 Ahead()
	{
		return Vector3.Scale(Scene.MainCamera.transform.forward, new Vector3(1f, 0f, 1f)).normalized;
	}

	// One of the game's infected placed the given distance ahead of the player, where the camera looks, with its back
	// turned.
	public static Zombie PlaceAhead(string name, float distance)
	{
		Vector3 ahead = Ahead();
		return Place(name, Scene.Mission.gameObject, Scene.Player.transform.position + ahead * distance, ahead).GetComponent<Zombie>();
	}

	// The player's kills through the scope of the sniper rifle in hand: one after another, an infected stands ahead
	// with its back turned, and takes a shot in the head at 8 m, or shots in the body at 20 m until it falls.
	public static void Kill(int zombies, int headshots)
	{
		HudController hud = Singleton.UI.Hud;
		Weapon rifle = Scene.Player.Inventory.Weapon;
		if (!hud.IsZoomMode())
			GameHarness.Tap(hud._zoomModeButton.GetComponent<UIButton>());
		Engine.RunFrames(2);
		for (int i = 0; i < zombies; i++)
		{
			bool head = i < headshots;
			Zombie zombie = PlaceAhead("Zombie1", head ? 8f : 20f);
			while (!zombie.IsDying())
			{
				Assert.True(GameHarness.RunUntil(() => !Scene.Player.IsReloading && rifle.GetAmmoInClip() > 0 && rifle.GetTimeToNextShot() <= 0f, 300));
				if (head)
					AimAt(() => zombie.HeadHitzone.transform.position, 0.2f);
				else
					AimAt(zombie.Center, 1.5f);
				GameHarness.Tap(hud._fireButton.GetComponent<UIButton>());
				Engine.RunFrames(10);
			}
		}
	}
}
