// Sound Manager

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Object=UnityEngine.Object;

/// <summary>
/// Plays named sound clips through a fixed pool of child AudioSources, reached by static helpers
/// that forward to the single live instance and return null or false, or do nothing, when there is
/// none. Clips are loaded from Resources under a prefixed path and cached, and the cache drops
/// non-playing clips whenever a mission completes or fails. Each play request scores the pool slots
/// to pick one, then applies a per-sound preset from game data. Update runs every frame to apply
/// dimming, fades and the user's sound volume, and moves slots that follow a Transform.
/// </summary>
public class SoundManager : MonoBehaviourAndLog
{
	/// <summary>
	/// Set at the end of Awake and cleared in OnDestroy; the static helpers test it, so calls made
	/// before Awake or after destruction are ignored.
	/// </summary>
	private static SoundManager _instance=null;

	/// <summary>
	/// Read in Awake to size the pool, and every later loop uses it as its bound, so changing it
	/// after Awake makes those loops index past the end of _managed.
	/// </summary>
	public int MaxAudioSources=8;
	/// <summary>
	/// Base slot priorities that GetManagedIndex compares; screen plays add the sound preset's
	/// priority on top. PriorityDefault equals PriorityPlayer.
	/// </summary>
	public const int PriorityAmbient			=0;
	public const int PriorityMusic				=1000;
	public const int PriorityPlayer				=2000;
	public const int PriorityScene				=3000;
	public const int PriorityDefault			=2000;
	/// <summary>
	/// Bookkeeping kept beside each pooled AudioSource: the Transform it follows, when it started,
	/// its priority, its target volume and its fade lengths in seconds.
	/// </summary>
	private struct ManagedAudioSource
	{
		public AudioSource audioSource;
		public Transform transform;
		public float startTime;
		public int priority;
		public float volume;
		public float fadeIn;
		public float fadeOut;
	}
	private ManagedAudioSource[] _managed;
	private GameData.AudioSourcePreset _defaultPreset=null;
	/// <summary>
	/// Maps short sound names to their count of pending background preload requests; Preloading
	/// takes the highest count first.
	/// </summary>
	private Dictionary<string, int> _preloadingQueue=new Dictionary<string, int>();
	/// <summary>
	/// True while Preloading runs, so _PreloadInBackground does not start a second coroutine.
	/// </summary>
	private bool _preloadingLock=false;
	private Dictionary<string, AudioClip> _cache=new Dictionary<string, AudioClip>();
	/// <summary>
	/// Incremented on each cache hit and removed together with its _cache entry.
	/// </summary>
	private Dictionary<string, int> _cacheHits=new Dictionary<string, int>();
	private float _dynamicVolume=1.0f;

	public static float DynamicVolume
	{
		// Product of the dimming factor and the user setting, each taken as 1 when its owner is
		// missing; for example, dimmed to 0.5 with a setting of 0.8 gives 0.4.
		get { return (_instance?_instance._dynamicVolume:1.0f)*(Singleton.Exists()?Singleton.Settings.SoundVolume:1.0f); }
		set
		{
			// Without an instance the new value is discarded.
			if(_instance)
			{
				_instance._dynamicVolume=value;
			}
		}
	}

	private void OnMissionCompleted(string param)
	{
		_CleanupCache();
	}

	private void OnMissionFailed(string param1, GameEvents.MissionFailure param2, Mission.Type param3)
	{
		_CleanupCache();
	}

	private void Awake()
	{
		LogTo("Other.SoundManager");

		_managed=new ManagedAudioSource[MaxAudioSources];
		for(int i=0;i<MaxAudioSources;i++)
		{
			// Slots are named AudioSource_1 to AudioSource_N and parented to the manager, so they
			// are destroyed with it.
			GameObject go=new GameObject(string.Format("AudioSource_{0}", i+1));
			go.transform.position=this.transform.position;
			go.transform.parent=this.transform;
			_managed[i].audioSource=go.AddComponent<AudioSource>();
			_managed[i].transform=null;
			_managed[i].startTime=0.0f;
			_managed[i].volume=0.0f;
			_managed[i].priority=PriorityAmbient;
			_managed[i].fadeIn=0.0f;
			_managed[i].fadeOut=0.0f;
		}

		// Captured from slot 0 before anything plays, so the default preset holds a fresh
		// AudioSource's settings; it is used for sounds that have no preset of their own.
		_defaultPreset=new GameData.AudioSourcePreset();
		_defaultPreset.Capture(_managed[0].audioSource);

		// Mission end triggers _CleanupCache.
		Singleton.GameEvents.OnMissionCompleted+=OnMissionCompleted;
		Singleton.GameEvents.OnMissionFailed+=OnMissionFailed;

		_instance=this;
	}

	private void OnDestroy()
	{
		StopAllCoroutines();

		// Unsubscribes only while Singleton still exists.
		if(Singleton.Exists()) { Singleton.GameEvents.OnMissionCompleted-=OnMissionCompleted; }
		if(Singleton.Exists()) { Singleton.GameEvents.OnMissionFailed-=OnMissionFailed; }

		_instance=null;
	}

	private void Update()
	{
		// Dynamic Volume

		// Only dimming takes the channels toward the dimmed level; the user's sound volume scales
		// each channel's own volume and fades below.
		float dynamicVolume=DynamicVolume;
		if(_dynamicVolume<1.0f)
		{
			for(int i=0;i<MaxAudioSources;i++)
			{
				// While dimming, clips whose name contains slow_mo keep their current volume.
				if(_managed[i].audioSource.clip && _managed[i].audioSource.clip.name.Contains("slow_mo"))
				{
					continue;
				}

				float deltaVolume=dynamicVolume-_managed[i].audioSource.volume;
				// Moves at 2 volume units per unscaled second, because dividing by timeScale
				// undoes the game's time scaling; at timeScale 0.5 and deltaTime 0.01 the step is
				// 0.04.
				float step=Mathf.Sign(deltaVolume)*2.0f*Time.deltaTime/Time.timeScale;
				// Clamps the step so it lands exactly on the target instead of overshooting.
				if(Mathf.Abs(step)>Mathf.Abs(deltaVolume)) { step=deltaVolume; }
				if(step<0.0f) { step*=Mathf.Abs(Mathf.Sign(step)); }
				_managed[i].audioSource.volume+=step;
			}
		}
		else
		{
			// When not dimming, each occupied slot's volume is recomputed from its stored volume.
			for(int i=0;i<MaxAudioSources;i++)
			{
				if(_managed[i].audioSource.clip)
				{
					float deltaTime=Time.time-_managed[i].startTime;
					if(_managed[i].fadeIn>0.0f && deltaTime<=_managed[i].fadeIn)
					{
						// Fade-in factor grows with elapsed time; fadeIn 2 at 0.5 seconds gives
						// 0.25.
						float factor=Mathf.Clamp01(deltaTime/_managed[i].fadeIn);
						_managed[i].audioSource.volume=_managed[i].volume*factor*dynamicVolume;
					}
					else if(_managed[i].fadeOut>0.0f)
					{
						// Fade-out counts down to the clip's end: length 10, fadeOut 2 and elapsed
						// 9 give 0.5, and earlier the factor clamps to 1. Once elapsed time passes
						// the length, the factor stays 0.
						float factor=Mathf.Clamp01((_managed[i].audioSource.clip.length-deltaTime)/_managed[i].fadeOut);
						_managed[i].audioSource.volume=_managed[i].volume*factor*dynamicVolume;
					}
					else if(_managed[i].audioSource.volume!=_managed[i].volume*dynamicVolume)
					{
						_managed[i].audioSource.volume=_managed[i].volume*dynamicVolume;
					}
				}
			}
		}

		// Transform

		for(int i=0;i<MaxAudioSources;i++)
		{
			// Keeps the slot at the followed Transform, and drops the link once the slot stops
			// playing.
			if(_managed[i].audioSource.clip && _managed[i].transform)
			{
				_managed[i].audioSource.transform.position=_managed[i].transform.position;
				if(!_managed[i].audioSource.isPlaying) { _managed[i].transform=null; }
			}
		}
	}

	private string GetFullSoundName(string soundName)
	{
		// Every cache key and loaded clip name carries this prefix, and _IsPlaying and _Stop
		// compare against it.
		return "22Khz/"+soundName;
	}

	private AudioClip LoadAudioClip(string soundName)
	{
		if(soundName==null) { return null; }
		if(soundName.Length==0) { return null; }
		soundName=GetFullSoundName(soundName);
		if(_cache.ContainsKey(soundName))
		{
			int cacheHits=_cacheHits[soundName];
			_cacheHits[soundName]++;
			return _cache[soundName];
		}
		AudioClip audioClip=Resources.Load(soundName, typeof(AudioClip)) as AudioClip;
		// Failed loads are not cached, so each later call for that name tries Resources.Load
		// again.
		if(!audioClip) { return null; }
		// Renaming to the full name lets _IsPlaying and _Stop match slots by clip name.
		audioClip.name=soundName;
		_cache.Add(soundName, audioClip);
		_cacheHits.Add(soundName, 1);
		return audioClip;
	}

	/// <summary>
	/// Returns the slot with the highest score. Because the test is strict, the earliest slot wins
	/// ties, and slot 0 is always taken first, so -1 comes back only when the pool is empty. Empty
	/// slots and slots already holding this clip score infinity.
	/// </summary>
	private int GetManagedIndex(int priority, Vector3 position, AudioClip audioClip)
	{
		int index=-1;
		float earliestValue=0.0f;

		Vector3 cameraPosition=Scene.Exists()?(Scene.Camera?Scene.Camera.transform.position:Vector3.zero):Vector3.zero;

		for(int i=0;i<MaxAudioSources;i++)
		{
			float deltaTime=0.0f;
			if(_managed[i].audioSource.clip)
			{
				if(_managed[i].audioSource.clip==audioClip) // Return previously allocated source for current clip
				{
					deltaTime=float.PositiveInfinity;
				}
				else if(_managed[i].priority>=priority)
				{
					// A slot at equal or higher priority scores its age, so the oldest one is
					// reused.
					deltaTime=Time.time-_managed[i].startTime;
					if(priority>=PriorityScene && _managed[i].audioSource.isPlaying)
					{
						// For scene-level requests against a playing slot, the score is that
						// slot's camera distance divided by the new sound's; a slot 30 away
						// against a new sound 10 away scores 3, so far sounds are replaced first.
						deltaTime=(_managed[i].audioSource.transform.position-cameraPosition).magnitude/(position-cameraPosition).magnitude;
					}
				}
				else if(_managed[i].priority<priority && !_managed[i].audioSource.isPlaying)
				{
					deltaTime=Time.time-_managed[i].startTime;
				}
			}
			else
			{
				deltaTime=float.PositiveInfinity;
			}

			// Lower-priority slots that are still playing keep score 0, so they are replaced only
			// when every slot scores 0, and then slot 0 is used.
			if(index<0 || deltaTime>earliestValue)
			{
				index=i;
				earliestValue=deltaTime;
			}
		}

		return index;
	}

	private int GetCacheMemorySize()
	{
		int cacheSize=0;
		foreach(var item in _cache)
		{
			// Estimates bytes assuming 16-bit samples; a stereo clip of 44100 samples counts
			// 176400.
			cacheSize+=item.Value.samples*item.Value.channels*2; // 16 bit samples
		}
		return cacheSize;
	}

	/// <summary>
	/// Removes from the cache every clip not playing on a slot, while slots keep their assigned
	/// clips.
	/// </summary>
	private void _CleanupCache()
	{
		int cacheSize=GetCacheMemorySize();

		List<string> clipsToRemove=new List<string>();

		foreach(var item in _cache)
		{
			if(!_IsPlaying(item.Key))
			{
				clipsToRemove.Add(item.Key);
			}
		}

		foreach(var key in clipsToRemove)
		{
			_cache.Remove(key);
			_cacheHits.Remove(key);
		}

		int newCacheSize=GetCacheMemorySize();


	}

	private AudioClip _Preload(string soundName)
	{
		return LoadAudioClip(soundName);
	}

	private void _PreloadInBackground(string soundName)
	{
		int requestCount;
		if(_preloadingQueue.TryGetValue(soundName, out requestCount))
		{
			_preloadingQueue.Remove(soundName);
		}
		// requestCount is 0 when the name is absent, so a first request stores 1; removing and
		// re-adding increments an existing count.
		_preloadingQueue.Add(soundName, requestCount+1);
		// The coroutine is started by name, and names queued while it waits are picked up by its
		// running loop.
		if(!_preloadingLock) { StartCoroutine("Preloading"); }
	}

	private IEnumerator Preloading()
	{
		_preloadingLock=true;

		while(_preloadingQueue.Count>0)
		{
			// Find sound name with highest number of requests

			string mostUrgentSoundName=string.Empty;
			int maxNumberOfRequests=0;
			// The strict test lets the first enumerated name win ties, and every count is at least
			// 1, so a name is always found.
			foreach(var request in _preloadingQueue)
			{
				if(request.Value>maxNumberOfRequests)
				{
					maxNumberOfRequests=request.Value;
					mostUrgentSoundName=request.Key;
				}
			}
			_preloadingQueue.Remove(mostUrgentSoundName);

			if(_cache.ContainsKey(GetFullSoundName(mostUrgentSoundName)))
			{
				// An already cached sound costs only a one-frame wait.
				yield return new WaitForEndOfFrame();
			}
			else
			{
				AudioClip audioClip=LoadAudioClip(mostUrgentSoundName);
				// Waits the clip's length in scaled seconds before the next load, which spreads
				// loads out; a failed load waits zero.
				yield return new WaitForSeconds(audioClip?audioClip.length:0.0f);
			}
		}

		_preloadingLock=false;
	}

	private bool _IsPlaying(string soundName)
	{
		bool isPlaying=true;
		soundName=GetFullSoundName(soundName);
		for(int i=0;i<MaxAudioSources;i++)
		{
			if(_managed[i].audioSource.clip && _managed[i].audioSource.clip.name==soundName)
			{
				// Only the first slot holding the clip is checked, so this returns false if that
				// slot has stopped, even when a later slot holds the same clip.
				return _managed[i].audioSource.isPlaying==isPlaying;
			}
		}
		return false;
	}

	private void _Stop(string soundName)
	{
		soundName=GetFullSoundName(soundName);
		for(int i=0;i<MaxAudioSources;i++)
		{
			if(_managed[i].audioSource.clip && _managed[i].audioSource.clip.name==soundName)
			{
				_managed[i].audioSource.Stop();
				// Stops only the first slot holding the clip.
				break;
			}
		}
	}

	private AudioClip _Play(string soundName, int priority, float volume, float pan, bool loop, float fadeIn, float fadeOut)
	{
		AudioClip audioClip=LoadAudioClip(soundName);
		if(audioClip)
		{
			// Screen sounds pass the origin; the position matters in GetManagedIndex only for
			// scene-level priorities.
			int i=GetManagedIndex(priority, Vector3.zero, audioClip);
			if(i>=0)
			{
				if(_managed[i].audioSource.isPlaying)
				{
					_managed[i].audioSource.Stop();
				}

				_managed[i].audioSource.clip=audioClip;
				_managed[i].transform=null;
				_managed[i].startTime=Time.time;
				_managed[i].priority=priority;
				_managed[i].volume=volume;
				_managed[i].fadeIn=fadeIn;
				_managed[i].fadeOut=fadeOut;
				// The starting volume is capped by DynamicVolume, and the next Update replaces it
				// according to fades and dimming.
				_managed[i].audioSource.volume=Mathf.Min(volume, DynamicVolume);
				_managed[i].audioSource.loop=loop;
				_managed[i].audioSource.pan=pan;

				// The preset is looked up by short name, falls back to the default, and is applied
				// after loop and pan are set.
				GameData.AudioSourcePreset preset=Singleton.GameData.GetAudioSourcePreset(soundName);
				preset=preset==null?_defaultPreset:preset;
				preset.Apply(_managed[i].audioSource);
				// The preset priority goes into the stored priority only, so later slot choices
				// see the combined value.
				_managed[i].priority+=preset.Priority;

				_managed[i].audioSource.Play();

				return audioClip;
			}
		}

		return null;
	}

	private AudioClip _PlayExclusive(string soundName, int priority, float volume, float pan, bool loop, float fadeIn, float fadeOut)
	{
		// Starts the sound only when no matching slot is playing. Otherwise it returns the clip,
		// counting a cache hit, and leaves the playing sound alone.
		if(!IsPlaying(soundName)) { return Play(soundName, priority, volume, pan, loop, fadeIn, fadeOut); }
		return LoadAudioClip(soundName);
	}

	private AudioClip _Play(string soundName, Vector3 position, Transform t, float minDistance, float maxDistance, bool loop)
	{
		AudioClip audioClip=LoadAudioClip(soundName);
		if(audioClip)
		{
			int i=GetManagedIndex(PriorityScene, position, audioClip);
			if(i>=0)
			{
				if(_managed[i].audioSource.isPlaying)
				{
					_managed[i].audioSource.Stop();
				}

				// Starts at the Transform's position when one is given, else at the fixed
				// position.
				_managed[i].audioSource.gameObject.transform.position=t?t.position:position;
				_managed[i].audioSource.clip=audioClip;
				_managed[i].transform=t;
				_managed[i].startTime=Time.time;
				// 3D sounds always use PriorityScene, and the preset's priority is not added here.
				_managed[i].priority=PriorityScene;
				_managed[i].volume=1.0f;
				_managed[i].fadeIn=0.0f;
				_managed[i].fadeOut=0.0f;
				_managed[i].audioSource.volume=Mathf.Min(1.0f, DynamicVolume);
				_managed[i].audioSource.pan=0.0f;
				_managed[i].audioSource.loop=loop;
				_managed[i].audioSource.minDistance=minDistance;
				_managed[i].audioSource.maxDistance=maxDistance;

				GameData.AudioSourcePreset preset=Singleton.GameData.GetAudioSourcePreset(soundName);
				preset=preset==null?_defaultPreset:preset;
				preset.Apply(_managed[i].audioSource);

				_managed[i].audioSource.Play();

				return audioClip;
			}
		}

		return null;
	}

	private AudioClip _PlayExclusive(string soundName, Vector3 position, Transform t, float minDistance, float maxDistance, bool loop)
	{
		if(!IsPlaying(soundName)) { return _Play(soundName, position, t, minDistance, maxDistance, loop); }
		return LoadAudioClip(soundName);
	}

	// Static Helpers

	public static AudioClip Preload(string soundName)
	{
		// Loads synchronously and returns the clip, or null when it is missing or no instance
		// exists.
		return _instance?_instance._Preload(soundName):null;
	}

	public static void PreloadInBackground(string soundName)
	{
		if(_instance) { _instance._PreloadInBackground(soundName); }
	}

	public static bool IsPlaying(string soundName)
	{
		return _instance?_instance._IsPlaying(soundName):false;
	}

	public static void Stop(string soundName)
	{
		if(_instance) { _instance._Stop(soundName); }
	}

	public static AudioClip Play(string soundName, int priority, float volume, float pan, bool loop, float fadeIn, float fadeOut) // Screen
	{
		return _instance?_instance._Play(soundName, priority, volume, pan, loop, fadeIn, fadeOut):null;
	}

	public static AudioClip Play(string soundName, int priority, float volume, float pan, bool loop) // Screen
	{
		return _instance?_instance._Play(soundName, priority, volume, pan, loop, 0.0f, 0.0f):null;
	}

	public static AudioClip Play(string soundName, int priority, bool loop = false) // Screen
	{
		return _instance?_instance._Play(soundName, priority, 1.0f, 0.0f, loop, 0.0f, 0.0f):null;
	}

	public static AudioClip Play(string soundName, bool loop = false) // Screen
	{
		return _instance?_instance._Play(soundName, PriorityDefault, 1.0f, 0.0f, loop, 0.0f, 0.0f):null;
	}

	public static AudioClip PlayExclusive(string soundName, int priority, float volume, float pan, bool loop, float fadeIn, float fadeOut) // Screen
	{
		return _instance?_instance._PlayExclusive(soundName, priority, volume, pan, loop, fadeIn, fadeOut):null;
	}

	public static AudioClip PlayExclusive(string soundName, int priority, float volume, float pan, bool loop = false) // Screen
	{
		return _instance?_instance._PlayExclusive(soundName, priority, volume, pan, loop, 0.0f, 0.0f):null;
	}

	public static AudioClip PlayExclusive(string soundName, int priority, bool loop) // Screen
	{
		return _instance?_instance._PlayExclusive(soundName, priority, 1.0f, 0.0f, loop, 0.0f, 0.0f):null;
	}

	public static AudioClip PlayExclusive(string soundName, bool loop = false) // Screen
	{
		return _instance?_instance._PlayExclusive(soundName, PriorityDefault, 1.0f, 0.0f, loop, 0.0f, 0.0f):null;
	}

	public static AudioClip Play(string soundName, Vector3 position, float minDistance = 5.0f, float maxDistance = 25.0f, bool loop = false) // 3D
	{
		return _instance?_instance._Play(soundName, position, null, minDistance, maxDistance, loop):null;
	}

	public static AudioClip PlayExclusive(string soundName, Vector3 position, float minDistance = 5.0f, float maxDistance = 25.0f, bool loop = false) // 3D
	{
		return _instance?_instance._PlayExclusive(soundName, position, null, minDistance, maxDistance, loop):null;
	}

	public static AudioClip Play(string soundName, Transform transform, float minDistance, float maxDistance, bool loop = false) // Dynamic 3D
	{
		// Vector2.zero converts to the origin; with a Transform given, this position only feeds
		// the distance ratio in GetManagedIndex.
		return _instance?_instance._Play(soundName, Vector2.zero, transform, minDistance, maxDistance, loop):null;
	}

	public static AudioClip PlayExclusive(string soundName, Transform transform, float minDistance, float maxDistance, bool loop) // Dynamic 3D
	{
		return _instance?_instance._PlayExclusive(soundName, Vector3.zero, transform, minDistance, maxDistance, loop):null;
	}
}
