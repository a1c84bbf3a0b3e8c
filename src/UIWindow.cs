using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the game's windows and popups. A window registers in UI.OpenedWindows when it wakes and
/// is placed at _position, one layer in front of the windows already open. It shows itself at Start
/// unless it was hidden first, or earlier when Show or Overlay is called. Showing activates it
/// (Activate, OnShowDelegate); hiding deactivates it and its GameObject. WithPause pauses the game
/// while the window is not hidden. Close deactivates it, leaves UI.OpenedWindows, calls
/// OnDestroyDelegate and destroys the GameObject; destroying it any other way does the same.
/// </summary>
public class UIWindow : MonoBehaviour
{
	// Depth between window layers; a higher layer sits nearer the camera (smaller z).
	private const float LayerDepth = 10f;
	private const float DefaultFadeAlpha = 0.6f;

	// Windows now holding the dialog pause; static, so Restart clears it after a reload.
	private static int _pausingWindows;

	public Action OnShowDelegate;
	public Action OnDestroyDelegate;

	protected Vector2 _position;
	protected bool _started;

	private int _layerNum;
	private bool _hidden;
	private bool _active;
	private bool _withPause;
	private bool _pausing;
	private bool _closed;
	private UISingleSprite _fade;

	// 0 for the first window open; each window opened over others gets the next layer.
	public int LayerNum
	{
		get { return _layerNum; }
	}

	public bool Hidden
	{
		get { return _hidden; }
	}

	public static void Restart()
	{
		_pausingWindows = 0;
	}

	protected virtual void Awake()
	{
		List<UIWindow> opened = Singleton.UI.OpenedWindows;
		_layerNum = NextLayer(opened);
		PlaceAtLayer();
		opened.Add(this);
	}

	protected virtual void Start()
	{
		_started = true;
		if (!_hidden && !_active)
		{
			Show();
		}
	}

	protected virtual void OnDestroy()
	{
		CloseInternal();
	}

	// Called each time the window becomes visible.
	protected virtual void Activate()
	{
	}

	// Called each time the window stops being visible: hidden, closed or destroyed.
	protected virtual void Deactivate()
	{
	}

	public void Show()
	{
		if (_closed)
			return;
		bool wasHidden = _hidden;
		_hidden = false;
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
		if (wasHidden)
		{
			// A window that waited hidden comes up in front of those opened meanwhile.
			List<UIWindow> opened = Singleton.UI.OpenedWindows;
			opened.Remove(this);
			_layerNum = NextLayer(opened);
			PlaceAtLayer();
			opened.Add(this);
		}
		ApplyPause();
		if (!_active)
		{
			_active = true;
			Activate();
			if (OnShowDelegate != null)
			{
				OnShowDelegate();
			}
		}
	}

	public void Hide()
	{
		_hidden = true;
		ReleasePause();
		DeactivateInternal();
		gameObject.SetActive(false);
	}

	// Shows the window at once over the others.
	public void Overlay()
	{
		Show();
	}

	public void Close()
	{
		if (_closed)
			return;
		CloseInternal();
		Destroy(gameObject);
	}

	// True while the window is visible and no visible window was opened over it.
	public bool IsTopmost()
	{
		if (_hidden || _closed)
			return false;
		List<UIWindow> opened = Singleton.UI.OpenedWindows;
		for (int i = opened.Count - 1; i >= 0; i--)
		{
			UIWindow w = opened[i];
			if (w == null || w.Hidden)
				continue;
			return w == this;
		}
		return false;
	}

	// Pauses the game (TimeControl dialog pause) from now on while the window is not hidden, until
	// it closes.
	public void WithPause()
	{
		_withPause = true;
		if (!_hidden)
		{
			ApplyPause();
		}
	}

	public void WithFade()
	{
		WithFade(DefaultFadeAlpha);
	}

	// Puts a black screen-sized sprite of the given alpha just behind the window.
	public void WithFade(float alpha)
	{
		if (_fade == null)
		{
			GameObject go = new GameObject("Fade");
			go.layer = gameObject.layer;
			go.transform.parent = transform;
			_fade = go.AddComponent<UISingleSprite>();
		}
		_fade.transform.position = new Vector3(0f, 0f, transform.position.z + 1f);
		_fade.SetSize(GUIUtils.ScreenWidth(), GUIUtils.ScreenHeight());
		_fade.SetColor(new Color(0f, 0f, 0f, alpha));
	}

	private static int NextLayer(List<UIWindow> opened)
	{
		int layer = 0;
		foreach (UIWindow w in opened)
		{
			if (w != null)
				layer = Mathf.Max(layer, w._layerNum + 1);
		}
		return layer;
	}

	private void PlaceAtLayer()
	{
		transform.position = new Vector3(_position.x, _position.y, -_layerNum * LayerDepth);
	}

	private void ApplyPause()
	{
		if (_withPause && !_pausing)
		{
			_pausing = true;
			_pausingWindows++;
			TimeControl.Pause(true, TimeControl.PauseTypes.Dialog);
		}
	}

	private void ReleasePause()
	{
		if (!_pausing)
			return;
		_pausing = false;
		_pausingWindows = Mathf.Max(0, _pausingWindows - 1);
		if (_pausingWindows == 0)
		{
			TimeControl.Pause(false, TimeControl.PauseTypes.Dialog);
		}
	}

	private void DeactivateInternal()
	{
		if (!_active)
			return;
		_active = false;
		Deactivate();
	}

	// Runs once, from Close or from OnDestroy, whichever comes first.
	private void CloseInternal()
	{
		if (_closed)
			return;
		_closed = true;
		ReleasePause();
		DeactivateInternal();
		if (Singleton.Exists())
		{
			Singleton.UI.OpenedWindows.Remove(this);
		}
		if (OnDestroyDelegate != null)
		{
			OnDestroyDelegate();
		}
	}
}
