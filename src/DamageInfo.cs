/*
 * Base damage record holding the amount, type, source, momentum and outcome chances, and rolling
 * the mutilation and stun results as soon as their chances are set.
 */
using UnityEngine;

public abstract class DamageInfo
{
    public enum HitZone
    {
        Default,
        Head
    }

    public enum Type
    {
    	Melee,
    	Laceration,
    	Bullet,
    	Explosion,
    	/// <summary>
    	/// Count follows the four real types, so its value is 4.
    	/// </summary>
    	Count
    }
    
    public DamageInfo(float damage_, DamageInfo.Type type_, Character source_, Vector3 momentum_, float defragChance_, float mutilationChance_, float stunChance_, float ragdollChance_)
    {
        damage = damage_;
        // Starts equal to the full damage.
        actualDamage = damage;
    	type = type_;
    	source = source_;
    	momentum = momentum_;
    	defragChance = defragChance_;
    	this.mutilationChance = mutilationChance_;
    	this.stunChance = stunChance_;
        // Every hit starts in the default zone.
        this.hitZone = DamageInfo.HitZone.Default;
        this.ragdollChance = ragdollChance_;
    }
    
    /// <summary>
    /// Each assignment, including the constructor's, rolls Util.Chance again and overwrites
    /// mutilated, so resetting the chance gives a new random outcome.
    /// </summary>
    public float mutilationChance
    {
    	get {return this._mutilationChance;}
    	set 
    	{
    		this._mutilationChance = value;
    		this.mutilated = Util.Chance(this.mutilationChance);
    	}
    }
    
    public float stunChance
    {
    	get {return this._stunChance;}
    	set 
    	{
    		this._stunChance = value;
			this.stunned = Util.Chance(this.stunChance);
    	}
    }
    
	public float damage;
    public float actualDamage;
	public Type type;
	public Character source;
	public Vector3 momentum;
	public float defragChance;
	private float _mutilationChance = 0;
    public bool mutilated;
    public float ragdollChance;
	private float _stunChance = 0;
    public bool stunned;
    public HitZone hitZone;
}
