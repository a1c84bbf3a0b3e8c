/*
 * Damage record for explosions that adds the epicenter, radius and an optional consumable; the
 * ragdoll chance passed to the base is always 100.
 */
using UnityEngine;

public class ExplosionInfo : DamageInfo
{
	public ExplosionInfo(float damage_, Type type_, Character source_, Vector3 momentum_, float defragChance_, float mutilationChance_, float stunChance_, Vector3 epicenter_, float radius_, Consumable consumable_ = null) : base(damage_, type_, source_, momentum_, defragChance_, mutilationChance_, stunChance_, 100)
	{
		consumable = consumable_;
        epicenter = epicenter_;
        radius = radius_;
	}
	
	public Consumable consumable;
	public Vector3 epicenter;
    public float radius;
}
