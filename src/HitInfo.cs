/*
 * Damage record for a direct hit that adds the critical modifier, hit point and struck object; the
 * ragdoll chance defaults to 0 when not given.
 */
using UnityEngine;

public class HitInfo : DamageInfo
{
	public HitInfo(float damage_, Type type_, Character source_, Vector3 momentum_, float defragChance_, float mutilationChance_, float stunChance_, float criticalMod_, Vector3 hitPoint_, GameObject hitObject_, float ragdollChance_ = 0f) : base(damage_, type_, source_, momentum_, defragChance_, mutilationChance_, stunChance_, ragdollChance_)
	{
		criticalMod = criticalMod_;
		hitPoint = hitPoint_;
		hitObject = hitObject_;
	}
	
	public float criticalMod;
	public Vector3 hitPoint;
	public GameObject hitObject;
}
