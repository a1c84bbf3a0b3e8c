// Stand-in for the GUI add-on's UIManager (add-on not available here): the scene's UI cameras and its pointer
// listeners. No device input is polled here, so listeners are only kept.
using System.Collections.Generic;
using UnityEngine;

public class UIManager : MonoBehaviour
{
	static UIManager s_instance;

	public EZCameraSettings[] uiCameras = new EZCameraSettings[0];

	readonly List<PointerInfoDelegate> m_listeners = new List<PointerInfoDelegate>();

	public static UIManager instance
	{
		get
		{
			if (s_instance == null)
				s_instance = (UIManager)FindObjectOfType(typeof(UIManager));
			return s_instance;
		}
	}

	public static bool Exists()
	{
		return s_instance != null;
	}

	void Awake()
	{
		if (s_instance == null)
			s_instance = this;
	}

	void OnDestroy()
	{
		if (s_instance == this)
			s_instance = null;
	}

	public void AddMouseTouchPtrListener(PointerInfoDelegate del)
	{
		m_listeners.Add(del);
	}

	public void RemoveMouseTouchPtrListener(PointerInfoDelegate del)
	{
		m_listeners.Remove(del);
	}
}
