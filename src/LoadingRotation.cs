using UnityEngine;

/// <summary>
/// Spins in fixed steps, so the spinner ticks rather than turning smoothly.
/// </summary>
public class LoadingRotation : MonoBehaviour {
	private float delta = 0;
	private float deltaThreshold = 0.2f;

	// Update is called once per frame
	void Update ()
	{
		if(Time.timeScale > 0f) {
			// Dividing by timeScale turns scaled time back into real time, so speed does not
			// depend on the game speed. Nothing builds up while timeScale is 0.
			delta += Time.deltaTime / Time.timeScale;  //timeScale is 0 when popup and this script doesn't animate even code is still called
		}
		if(delta > deltaThreshold) {
			// Turns by π/6 rad (30°) per tick. One tick every 0.2 s gives a full turn in 2.4 s.
			transform.RotateAroundLocal (Vector3.forward, -0.5235984f);
			// Subtracting rather than resetting keeps any leftover time, so the pace holds over
			// time.
			delta -= deltaThreshold;
		}
	}
}
