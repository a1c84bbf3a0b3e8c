/*
 * Piper that switches smart off after the base Awake runs.
 */
using UnityEngine;

public class PiperMinion : Piper
{
	public PiperMinion()
	{
	}
	
	protected override void Awake()
	{
		base.Awake();
		smart = false;
	}
}
