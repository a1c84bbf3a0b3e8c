// Stand-in for the GUI add-on's UIManager (add-on not available here): the scene's UI cameras. No device input is
// polled here, so a pointer listener is never called.
using UnityEngine;

public class UIManager : MonoBehaviour
{
	static UIManager s_instance;

	public EZCameraSettings[] uiCameras = new EZCameraSettings[0];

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
	}

	public void RemoveMouseTouchPtrListener(PointerInfoDelegate del)
	{
	}
}
