// Stand-in for the Unity player's part (engine not available here): scene registry, asset loading, frame loop.
// A frame runs, in Unity's order: Start of new behaviours; the fixed steps due (Time.fixedDeltaTime each, as game
// time allows): FixedUpdate, then Physics.Simulate (rigidbodies fly, trigger and collision messages); Update;
// Invoke; coroutines; NavMeshAgents walk (Physics.MoveAgents); animation; LateUpdate; end-of-frame coroutines;
// pending destroys and level loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Plays the Unity player's part with a fixed-step loop: every frame advances game time by
	/// exactly FrameTime times the time scale and real time by FrameTime, where Unity measures each
	/// frame. Scenes come from builder delegates registered by name instead of scene files, and art
	/// assets are named placeholders rather than loaded content.
	/// </summary>
	public static class Engine
	{
		// Scene state
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
		internal static bool s_assetMode;
		internal static bool s_deferAwake;
		internal static bool s_inFrame;
		static bool s_loading;
		internal static int s_frameIndex;
		// Game time not yet covered by fixed steps.
		static float s_fixedPending;

		sealed class PendingDestroy
		{
			public Object obj;
			public float due;
		}

		sealed class PendingLoad
		{
			public string name;
			public AsyncOperation op;
			public int frame;
		}

		static readonly List<PendingDestroy> s_destroys = new List<PendingDestroy>();
		static readonly List<PendingLoad> s_asyncLoads = new List<PendingLoad>();
		static string s_pendingLevel;

		static readonly List<string> s_sceneNames = new List<string>();
		static readonly Dictionary<string, Action> s_sceneBuilders = new Dictionary<string, Action>();
		internal static int s_loadedLevel;
		internal static string s_loadedLevelName = "";

		static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
		static readonly Dictionary<string, Object> s_placeholders = new Dictionary<string, Object>();

		static string s_projectRoot;
		static string s_persistentDataPath;
		static string s_temporaryCachePath;

		// Settings and results of the player's part

		public static float FrameTime = 1f / 30f;
		public static NetworkReachability InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool QuitRequested { get; internal set; }

		public static string ProjectRoot
		{
			get
			{
				if (s_projectRoot == null)
					s_projectRoot = FindProjectRoot(Directory.GetCurrentDirectory()) ?? FindProjectRoot(AppContext.BaseDirectory) ?? Directory.GetCurrentDirectory();
				return s_projectRoot;
			}
			set { s_projectRoot = value; }
		}

		static string FindProjectRoot(string start)
		{
			for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "Assets")))
					return d.FullName;
			return null;
		}

		public static string PersistentDataPath
		{
			get
			{
				if (s_persistentDataPath == null)
					s_persistentDataPath = Environment.GetEnvironmentVariable("GAME_PERSISTENT_PATH") ?? Path.Combine(ProjectRoot, "run", "persistent");
				Directory.CreateDirectory(s_persistentDataPath);
				return s_persistentDataPath;
			}
			set { s_persistentDataPath = value; }
		}

		public static string TemporaryCachePath
		{
			get
			{
				if (s_temporaryCachePath == null)
					s_temporaryCachePath = Environment.GetEnvironmentVariable("GAME_CACHE_PATH") ?? Path.Combine(ProjectRoot, "run", "cache");
				Directory.CreateDirectory(s_temporaryCachePath);
				return s_temporaryCachePath;
			}
			set { s_temporaryCachePath = value; }
		}

		// Scenes

		public static void RegisterScene(string name, Action build)
		{
			if (!s_sceneBuilders.ContainsKey(name))
				s_sceneNames.Add(name);
			s_sceneBuilders[name] = build;
		}

		internal static string SceneName(int index)
		{
			return index >= 0 && index < s_sceneNames.Count ? s_sceneNames[index] : null;
		}

		static bool CheckScene(string name)
		{
			if (name != null && s_sceneBuilders.ContainsKey(name))
				return true;
			Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
			return false;
		}

		internal static void LoadLevel(string name)
		{
			if (!CheckScene(name))
				return;
			if (s_inFrame || s_loading)
				s_pendingLevel = name;
			else
				DoLoadLevel(name);
		}

		internal static AsyncOperation LoadLevelAsync(string name)
		{
			if (!CheckScene(name))
				return null;
			PendingLoad load = new PendingLoad();
			load.name = name;
			// The returned operation completes only when RunLoads does the whole load at the end
			// of a later frame, whereas Unity loads in the background over several frames.
			load.op = new AsyncOperation();
			load.frame = s_frameIndex;
			s_asyncLoads.Add(load);
			return load.op;
		}

		static void DoLoadLevel(string name)
		{
			s_loading = true;
			try
			{
				LoadScene(name);
			}
			finally
			{
				s_loading = false;
			}
		}

		static void LoadScene(string name)
		{
			Debug.Log("[Engine] loading scene '" + name + "'");
			foreach (GameObject go in s_objects.ToArray())
				if (!go.m_destroyed && (object)go.m_transform.m_parent == null && !go.m_dontDestroyOnLoad)
					Lifecycle.Destroy(go);
			s_loadedLevel = s_sceneNames.IndexOf(name);
			s_loadedLevelName = name;
			Time.s_levelLoadTime = Time.s_time;
			s_deferAwake = true;
			try
			{
				s_sceneBuilders[name]();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				s_deferAwake = false;
			}
			foreach (GameObject go in s_objects.ToArray())
				if (!go.m_destroyed && (object)go.m_transform.m_parent == null)
					Lifecycle.RefreshTree(go);
			object[] args = { s_loadedLevel };
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (mb.m_destroyed || !mb.m_gameObject.activeInHierarchy)
					continue;
				foreach (MethodInfo m in Lifecycle.FindMethods(mb.GetType(), "OnLevelWasLoaded"))
				{
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && ps[0].ParameterType == typeof(int))
					{
						Lifecycle.Call(mb, m, args);
						break;
					}
				}
			}
		}

		// Objects

		internal static void ScheduleDestroy(Object obj, float t)
		{
			PendingDestroy d = new PendingDestroy();
			d.obj = obj;
			d.due = Time.s_time + t;
			s_destroys.Add(d);
		}

		internal static void DestroyNow(Object obj)
		{
			Lifecycle.Destroy(obj);
		}

		internal static Object[] FindSceneObjects(Type type, int max)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in s_objects)
			{
				if (found.Count >= max)
					break;
				if (go.m_destroyed || !go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go.m_components)
					if (!c.m_destroyed && type.IsInstanceOfType(c) && found.Count < max)
						found.Add(c);
			}
			Object[] result = typeof(Object).IsAssignableFrom(type) ? (Object[])Array.CreateInstance(type, found.Count) : new Object[found.Count];
			for (int i = 0; i < found.Count; i++)
				result[i] = found[i];
			return result;
		}

		// Assets

		static readonly string[] s_textExtensions = { ".xml", ".txt", ".bytes", ".json", ".csv", ".html", ".htm", ".yaml" };

		static readonly Dictionary<string, string> s_artTypes = new Dictionary<string, string>
		{
			{ ".png", "Texture2D" }, { ".jpg", "Texture2D" }, { ".jpeg", "Texture2D" }, { ".tga", "Texture2D" },
			{ ".psd", "Texture2D" }, { ".gif", "Texture2D" }, { ".bmp", "Texture2D" }, { ".tif", "Texture2D" },
			{ ".exr", "Texture2D" }, { ".wav", "AudioClip" }, { ".mp3", "AudioClip" }, { ".ogg", "AudioClip" },
			{ ".aif", "AudioClip" }, { ".aiff", "AudioClip" }, { ".mat", "Material" }, { ".shader", "Shader" },
			{ ".cubemap", "Cubemap" }, { ".physicmaterial", "PhysicMaterial" }, { ".rendertexture", "RenderTexture" },
			{ ".anim", "AnimationClip" }, { ".ttf", "Font" }, { ".fontsettings", "Font" }, { ".mesh", "Mesh" }
		};

		static bool IsText(string ext)
		{
			return Array.IndexOf(s_textExtensions, ext) >= 0;
		}

		static bool IsArtType(Type type)
		{
			return type != null && type != typeof(Object) && typeof(Object).IsAssignableFrom(type)
				&& type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) && !typeof(TextAsset).IsAssignableFrom(type);
		}

		public static Object LoadAsset(string path, Type type)
		{
			if (string.IsNullOrEmpty(path))
				return null;
			if (type == null)
				type = typeof(Object);
			path = path.Replace('\\', '/');
			string full = Path.Combine(ProjectRoot, path);
			string ext = Path.GetExtension(path).ToLowerInvariant();
			bool exists = File.Exists(full);
			if (ext == ".prefab")
			{
				if (!exists)
					return null;
				GameObject prefab;
				if (!s_prefabs.TryGetValue(path, out prefab))
				{
					Debug.Log("[Engine] loading prefab " + path);
					prefab = PrefabLoader.Load(full, path, s_prefabs);
					s_prefabs[path] = prefab;
				}
				if (type.IsInstanceOfType(prefab))
					return prefab;
				if (prefab != null && typeof(Component).IsAssignableFrom(type))
					return prefab.GetComponent(type);
				return null;
			}
			if (IsText(ext))
			{
				if (!exists || !type.IsAssignableFrom(typeof(TextAsset)))
					return null;
				Debug.Log("[Engine] loading text asset " + path);
				return new TextAsset(Path.GetFileNameWithoutExtension(path), File.ReadAllBytes(full));
			}
			Type artType = type;
			string artName;
			if (artType == typeof(Object) && s_artTypes.TryGetValue(ext, out artName))
				artType = typeof(Object).Assembly.GetType("UnityEngine." + artName);
			// Unlike Unity, which gives null for a missing asset, a path whose file is absent
			// still gets a placeholder when its extension is a known art kind, .asset, or empty.
			if (!IsArtType(artType) || (!exists && ext.Length > 0 && !s_artTypes.ContainsKey(ext) && ext != ".asset"))
				return null;
			string key = path + "|" + artType.FullName;
			Object placeholder;
			if (!s_placeholders.TryGetValue(key, out placeholder))
			{
				// A placeholder carries only the file name, plus what PrefabLoader.FillAsset puts
				// in it for an existing .asset file, not the texture, sound or other content Unity
				// would load; one object per path and type is kept and returned again.
				placeholder = CreatePlaceholder(artType);
				if (placeholder != null)
				{
					placeholder.name = Path.GetFileNameWithoutExtension(path);
					if (exists && ext == ".asset")
						PrefabLoader.FillAsset(placeholder, full);
				}
				s_placeholders[key] = placeholder;
			}
			return placeholder;
		}

		static Object CreatePlaceholder(Type type)
		{
			if (type.IsAbstract)
				return null;
			ConstructorInfo best = null;
			foreach (ConstructorInfo c in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (best == null || c.GetParameters().Length < best.GetParameters().Length)
					best = c;
			if (best == null)
				return null;
			ParameterInfo[] ps = best.GetParameters();
			object[] args = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
			{
				Type pt = ps[i].ParameterType;
				if (pt == typeof(int))
					args[i] = 1;
				else if (pt == typeof(string))
					args[i] = "";
				else
					args[i] = pt.IsValueType ? Activator.CreateInstance(pt) : null;
			}
			try
			{
				return (Object)best.Invoke(args);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		internal static Object LoadResource(string path, Type type)
		{
			if (path == null)
				return null;
			if (type == null)
				type = typeof(Object);
			// Only the Assets/Resources folder at the project root is searched, where Unity
			// searches every folder named Resources; files with the requested base name are tried
			// with prefabs first, then text, then the rest.
			string rel = "Assets/Resources/" + path.Replace('\\', '/');
			string full = Path.Combine(ProjectRoot, rel);
			string dir = Path.GetDirectoryName(full);
			string relDir = Path.GetDirectoryName(rel).Replace('\\', '/');
			string baseName = Path.GetFileName(full);
			List<string> candidates = new List<string>();
			if (Directory.Exists(dir))
				foreach (string f in Directory.GetFiles(dir))
					if (string.Equals(Path.GetFileNameWithoutExtension(f), baseName, StringComparison.OrdinalIgnoreCase)
						&& !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
						candidates.Add(Path.GetFileName(f));
			candidates.Sort(delegate (string a, string b) { return Rank(Path.GetExtension(a)).CompareTo(Rank(Path.GetExtension(b))); });
			foreach (string file in candidates)
			{
				Object o = LoadAsset(relDir + "/" + file, type);
				if (o != null)
					return o;
			}
			if (IsArtType(type))
				return LoadAsset(rel, type);
			return null;
		}

		static int Rank(string ext)
		{
			ext = ext.ToLowerInvariant();
			if (ext == ".prefab")
				return 0;
			return IsText(ext) ? 1 : 2;
		}

		// Frame loop

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++)
				RunFrame();
		}

		public static void RunSeconds(float seconds)
		{
			float target = Time.s_time + seconds - 1e-5f;
			float realTarget = Time.s_realtime + seconds - 1e-5f;
			while (Time.s_time < target)
			{
				if (Time.s_timeScale <= 0f && Time.s_realtime >= realTarget)
					break;
				RunFrame();
			}
		}

		static void RunFrame()
		{
			s_frameIndex++;
			s_inFrame = true;
			try
			{
				Time.s_deltaTime = FrameTime * Time.s_timeScale;
				Time.s_time += Time.s_deltaTime;
				Time.s_realtime += FrameTime;
				RunStarts();
				RunFixedSteps();
				CallAll("Update");
				Invokes.Run();
				Coroutines.Run(false);
				Physics.MoveAgents(Time.s_deltaTime);
				try
				{
					Animation.TickAll();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				CallAll("LateUpdate");
				Coroutines.Run(true);
				RunDestroys();
				RunLoads();
			}
			finally
			{
				s_inFrame = false;
			}
			Time.s_frameCount++;
		}

		// The fixed steps due, one per Time.fixedDeltaTime of game time (Time.deltaTime reads the step meanwhile); like
		// Unity's maximumDeltaTime, a frame runs at most a third of a second of them.
		static void RunFixedSteps()
		{
			float frameDelta = Time.s_deltaTime;
			s_fixedPending = Mathf.Min(s_fixedPending + frameDelta, 1f / 3f);
			float step = Time.s_fixedDeltaTime;
			try
			{
				while (step > 0f && s_fixedPending >= step - 1e-6f)
				{
					s_fixedPending -= step;
					Time.s_deltaTime = step;
					CallAll("FixedUpdate");
					Physics.Simulate(step);
				}
			}
			finally
			{
				Time.s_deltaTime = frameDelta;
			}
		}

		static void RunStarts()
		{
			for (int guard = 0; guard < 100; guard++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in s_pendingStart.ToArray())
				{
					if (mb.m_destroyed)
					{
						s_pendingStart.Remove(mb);
						continue;
					}
					if (!mb.m_live)
						continue;
					s_pendingStart.Remove(mb);
					mb.m_started = true;
					any = true;
					MethodInfo m = Lifecycle.FindMethod(mb.GetType(), "Start", 0);
					if (m == null)
						continue;
					IEnumerator routine = Lifecycle.Call(mb, m, null) as IEnumerator;
					if (routine != null && !mb.m_destroyed)
						Coroutines.Start(mb, routine, null);
				}
				if (!any)
					break;
			}
		}

		static void CallAll(string name)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (!mb.m_live || !mb.m_started || mb.m_destroyed)
					continue;
				MethodInfo m = Lifecycle.FindMethod(mb.GetType(), name, 0);
				if (m != null)
					Lifecycle.Call(mb, m, null);
			}
		}

		static void RunDestroys()
		{
			foreach (PendingDestroy d in s_destroys.ToArray())
			{
				if (d.due > Time.s_time)
					continue;
				s_destroys.Remove(d);
				if (d.obj)
					Lifecycle.Destroy(d.obj);
			}
		}

		static void RunLoads()
		{
			if (s_pendingLevel != null)
			{
				string name = s_pendingLevel;
				s_pendingLevel = null;
				DoLoadLevel(name);
			}
			foreach (PendingLoad load in s_asyncLoads.ToArray())
			{
				if (load.frame >= s_frameIndex)
					continue;
				s_asyncLoads.Remove(load);
				DoLoadLevel(load.name);
				load.op.m_isDone = true;
			}
		}

		// Fresh engine

		public static void Reset()
		{
			s_inFrame = false;
			s_loading = false;
			s_deferAwake = false;
			s_assetMode = false;
			foreach (GameObject go in s_objects.ToArray())
				if (!go.m_destroyed && (object)go.m_transform.m_parent == null)
					Lifecycle.Destroy(go);
			s_objects.Clear();
			s_behaviours.Clear();
			s_pendingStart.Clear();
			Coroutines.Clear();
			Invokes.Clear();
			s_destroys.Clear();
			s_asyncLoads.Clear();
			s_pendingLevel = null;
			s_loadedLevel = 0;
			s_loadedLevelName = "";
			s_prefabs.Clear();
			s_placeholders.Clear();
			s_sceneBuilders.Clear();
			s_sceneNames.Clear();
			s_frameIndex = 0;
			s_fixedPending = 0f;
			Physics.Reset();
			AnimationClip.s_Named.Clear();
			QuitRequested = false;
			Time.Reset();
			Input.Reset();
		}
	}
}
