// Stand-in for the GUI add-on's EZCameraSettings (add-on not available here): a camera the UI is drawn with.
using System;
using UnityEngine;

[Serializable]
public class EZCameraSettings
{
	public Camera camera;
}
