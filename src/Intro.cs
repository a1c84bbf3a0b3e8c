/*
 * After one frame, keeps the screen awake, plays the intro movie full screen, waits a second and
 * then loads the _Start scene.
 */
using System.Collections;

using UnityEngine;

public class Intro : MonoBehaviour
{

	private IEnumerator Start ()
	{
	  yield return null;

       Screen.sleepTimeout = SleepTimeout.NeverSleep;

       Handheld.PlayFullScreenMovie ("Movies/CKZ2_1024x600.3gp", Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFill);

		yield return new WaitForSeconds(1);
		Application.LoadLevel( "_Start" );
	}	
}
