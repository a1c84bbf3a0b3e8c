/*
 * A Human that rides in the helicopter: it loops the helicopter animation on that object, never
 * shows health, starts Staying, and on hurt only sometimes plays a pain sound instead of the base
 * hurt handling.
 */
using UnityEngine;

public class HumanInHelicopter : Human
{
	protected override void Awake()
	{
		base.Awake();
		GameObject helicopter = Util.Find("InHelicopter");
		string animationName = "wallis_helicopter";

		helicopter.animation[animationName].wrapMode = WrapMode.Loop;
		helicopter.animation.Play(animationName);
		showHealth = ShowHealth.Never;
	}
	
	protected override void Start()
	{
		base.Start();
		ChangeState(State.Staying);
	}
	
	protected override void OnHurt(DamageInfo info)
	{	
		if(PainSound != null && PainSound.Length > 0)
			if(Util.DoRarely(this, "SURUGADOI", 0.33f))
					SoundManager.PlayExclusive(PainSound[Random.Range(0, PainSound.Length)], transform.position + Util.RandomInCircle()*1.5f, 10f, 50f, false);
	}
	
	protected override void Animate(bool firstRun)
	{
		// While Staying the base animation step is skipped entirely; it resumes only after another
		// state is set.
		if(state == State.Staying) return;
		
		base.Animate(firstRun);
	}
}
