/*
 * Drives a hand-held melee weapon: it picks attack clips from the owner's animation component,
 * times each swing, and leaves hit detection to a trigger box built around the weapon model.
 * SetupModel builds that trigger plus a kinematic rigidbody and a MeleeWeaponDamager. Start needs
 * the owner already set; it decides whether the weapon uses looping (stab) clips and picks a first
 * clip. Update then runs a cycle: while the swing timer runs nothing changes. When the timer
 * expires, Update starts the next swing, holds the first frame while the owner wants to attack, or
 * fades the clip out.
 */
using UnityEngine;


public class MeleeWeapon : Weapon
{
    public float Damage = 1000.0f;
    public float Mass = 10.0f;
    public float PushbackChance = 100.0f;
    public float AttackSpeed = 1.0f;
    public float SpreadAngle = 1.0f;
	
	public const float ColliderLength = 1.5f; //meters
	// diameter of the careful imaginary cilinder that is just touching the edges of the collider
	public const float ColliderWidth = 0.3f; //meters
    /// <summary>
    /// Every name here needs a matching clip on the owner, plus a clip with the same name and a
    /// "_leg" suffix, because both are looked up whenever a name is selected.
    /// </summary>
    public string[] MeleeAnimations;
    public string[] BroadMeleeAnimations;  // Large sweeping motions instead of thrusts, that are favored when enemies are close
    public string HitSound;
    public string DrawSound;
    public string HideSound;
    public string IdleLoopSound;
    public float IdleLoopSoundFadeInTime;

    /// <summary>
    /// Runs for the length of the current swing; no new attack starts while it runs.
    /// </summary>
    CountdownTimer _timer = new CountdownTimer();
    AnimationState _meleeAnimation = null;
    AnimationState _meleeAnimationLeg = null;
    /// <summary>
    /// For looping weapons, this is the wrap mode ChooseMeleeAnimation searches for next:
    /// ClampForever picks the opening stab, Loop picks the repeated one.
    /// </summary>
    WrapMode _meleeAnimationWrapMode = WrapMode.ClampForever;
    bool _hasLoopMeleeAnimation = false;
    /// <summary>
    /// Counts the swings started in the current burst on looping weapons; it drops back to 0 when
    /// the owner stops wanting to attack.
    /// </summary>
    int _loopIndex = 0;

    MeleeWeaponDamager _meleeWeapondamager;


    // -------------------------------------------------------------------------------

    public override float GetSpreadAngle()
    {
        return SpreadAngle;
    }

    public bool IsPerformingAttack { get; set; }

    // -------------------------------------------------------------------------------

    protected override void Start()
    {
        base.Start();

        // Check if we are using looping melee animations (stab)
        foreach(string meleeAnimation in MeleeAnimations)
        {
            if (_owner.animation[meleeAnimation].wrapMode == WrapMode.Loop)
            {
                _hasLoopMeleeAnimation = true;
                break;
            }
        }

        // Choosing here gives Update and ResetAnimations a clip to work with from the first frame.
        ChooseMeleeAnimation();
        IsPerformingAttack = false;
    }

    // -------------------------------------------------------------------------------

    public DamageInfo.Type DamageType
    {
        // Looping (stab) weapons report Laceration damage, all others Melee.
        get { return _hasLoopMeleeAnimation ? DamageInfo.Type.Laceration : DamageInfo.Type.Melee; }
    }

    // -------------------------------------------------------------------------------

    public override bool IsMelee()
    {
        return true;
    }

    // -------------------------------------------------------------------------------

    public override void OnDraw()
    {
        if (DrawSound != string.Empty)
        {
            SoundManager.PlayExclusive(DrawSound, 2000, 1.0f, 0.0f);
        }

        if (IdleLoopSound != string.Empty)
        {
            SoundManager.PlayExclusive(IdleLoopSound, 2000, 1.0f, 0.0f, true, IdleLoopSoundFadeInTime, 0.0f);
        }
    }

    // -------------------------------------------------------------------------------

    public override void OnHide()
    {
        if (HideSound != string.Empty)
        {
            SoundManager.PlayExclusive(HideSound);
        }

        if (IdleLoopSound != string.Empty)
        {
            SoundManager.Stop(IdleLoopSound);
        }
    }

    // -------------------------------------------------------------------------------

    public override void SetupModel(GameObject model1, GameObject model2)
    {
        // The trigger goes on the object of the first renderer found in the model, not on the
        // model root.
        GameObject model = model1.GetComponentInChildren<Renderer>().gameObject;

        BoxCollider collider = model.AddComponent<BoxCollider>();
        collider.isTrigger = true;

        // adjusting size and center to fit the range better
        Vector3 center = collider.center;
        Vector3 size = collider.size;

        // get rid of any stray zeros first
        size -= Vector3.one * Mathf.Min(size.x, size.y, size.z);

        // make sure it has a local scale that gives the edges the Cilinder touch
        size -= Vector3.one * Mathf.Min(size.x, size.y, size.z);

        // map it onto the regular size dimensions so it has its proportions, but now its touching the tangents of the cilinder
        size = size.normalized * Mathf.Max(collider.size.x, collider.size.y, collider.size.z);


        // offset it along its local scale to have it match the distance
        center += size.normalized * (ColliderLength - Vector3.Dot(size, collider.size) ) * 0.5f;

        collider.center = center;
        model.layer = Const.LayerTransparentFX;


        // create the other vectors, that are orthogonal on the main vector
        Vector3 up = Vector3.Cross(size, new Vector3(size.y, size.z, size.x));
        Vector3 right = (Vector3.Cross(size, up));
        // now give it the required thickness
        collider.size = size.normalized * ColliderLength
                        + up.normalized * ColliderWidth
                        + right.normalized * ColliderWidth;

        // Unity reports trigger contacts only when one side has a rigidbody; making it kinematic
        // keeps physics from moving the weapon.
        Rigidbody rb = model.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        _meleeWeapondamager = model.AddComponent<MeleeWeaponDamager>();
        _meleeWeapondamager.Weapon = this;
    }

    // -------------------------------------------------------------------------------

    private void ChooseMeleeAnimation()
    {
        // Looping weapons take the first clip whose wrap mode matches _meleeAnimationWrapMode, or
        // a random clip if none matches. The mode is then set to Loop, so the opening clip is
        // chosen once and later picks take the looping clip.
        if (_hasLoopMeleeAnimation)
        {
            if (_meleeAnimationWrapMode == WrapMode.Loop)
            {
                _meleeAnimationWrapMode = WrapMode.Loop;
            }

            string selectedAnim = string.Empty;
            foreach (string meleeAnim in MeleeAnimations)
            {
                if (_owner.animation[meleeAnim].wrapMode == _meleeAnimationWrapMode)
                {
                    selectedAnim = meleeAnim;
                    break;
                }
            }
            if (selectedAnim.Length == 0)
            {
                // Then select random ones
                selectedAnim = MeleeAnimations.RandomFrom();
            }

            ResetAnimations();
            _meleeAnimation = _owner.animation[selectedAnim];
            _meleeAnimationLeg = _owner.animation[selectedAnim + "_leg"];

            _meleeAnimationWrapMode = WrapMode.Loop;
        }
        else
        {
            ResetAnimations();
            // Non-looping weapons pick a random clip. When more than one enemy is counted in front
            // of the player, a random broad clip replaces it.
            string selectedAnim = MeleeAnimations.RandomFrom();
            // Use broad attack if enemies are close
            if (BroadMeleeAnimations != null  &&  BroadMeleeAnimations.Length > 0  &&  GetNumEnemiesInFrontOfPlayer(60.0f) > 1)
            {
                selectedAnim = BroadMeleeAnimations.RandomFrom();
            }
            _meleeAnimation = _owner.animation[selectedAnim];
            _meleeAnimationLeg = _owner.animation[selectedAnim + "_leg"];
        }
    }

    // -------------------------------------------------------------------------------

    private int GetNumEnemiesInFrontOfPlayer(float coneAngle)
    {
        int numEnemyFaced = 0;
        Vector3 playerPos = Scene.Player.transform.position;
        Vector3 playerDir = Scene.Player.transform.forward;
        foreach(var enemy in Scene.Enemies)
        {
            Vector3 npcPos = enemy.transform.position;
            Vector3 npcDir = npcPos - playerPos; 
            // An enemy counts when it is within 2 m (squared distance 4) and the absolute cosine
            // between the player's forward and the direction to it is at most coneAngle converted
            // to radians.
            if (npcDir.sqrMagnitude <= 4.0f && Mathf.Abs(Vector3.Dot(playerDir, npcDir.normalized)) <= Mathf.Deg2Rad * coneAngle)
            {
                ++numEnemyFaced;
            }
        }
        return numEnemyFaced;
    }

    // -------------------------------------------------------------------------------

    public bool HasLoopMeleeAnimation
    {
        get { return _hasLoopMeleeAnimation; }
    }

    // -------------------------------------------------------------------------------

    void Update()
    {
        if (IdleLoopSound != string.Empty && !SoundManager.IsPlaying(IdleLoopSound))
        {
            SoundManager.PlayExclusive(IdleLoopSound, 2000, 1.0f, 0.0f, true, IdleLoopSoundFadeInTime, 0.0f);
        }

        // An attack request only counts while the owner is not dying, appearing or reloading.
        bool isShooting = _owner.IsShooting && !_owner.IsDyingOrAppearing() && !_owner.IsReloading;

        // Releasing the attack on a looping weapon switches back to the opening clip and restarts
        // the burst count.
        if (_hasLoopMeleeAnimation && !_owner.WantToShoot)
        {
            _meleeAnimationWrapMode = WrapMode.ClampForever;
            if (_meleeAnimation && _meleeAnimation.wrapMode != _meleeAnimationWrapMode)
            {
                ChooseMeleeAnimation();
            }
            _loopIndex = 0;
        }

        if (!_timer.IsRunning())
        {
            if (IsPerformingAttack)
            {
                ChooseMeleeAnimation();
                IsPerformingAttack = false;
            }

            if (isShooting)
            {
                // This holds only when exactly one swing has been made in the burst. The second
                // swing then re-chooses and, with the mode now Loop, moves from the opening clip
                // to the looping one.
                if (_hasLoopMeleeAnimation && _loopIndex > 0 && _loopIndex < 2)
                {
                    ChooseMeleeAnimation();
                }

                _meleeAnimation.time = 0.0f;
                _meleeAnimation.weight = 1.0f;
                _meleeAnimation.speed = AttackSpeed;
                _owner.animation.Play(_meleeAnimation.name);
				
				
				
                _meleeAnimationLeg.time = 0.0f;
                _meleeAnimationLeg.speed = AttackSpeed;
                _meleeAnimationLeg.enabled = true;
                // The leg clip is blended in at weight 0.33 over 0.1 s on top of the main clip.
                _owner.animation.Blend(_meleeAnimationLeg.name, 0.33f, 0.1f);

                // A swing lasts clip length over speed; e.g. a 0.8 s clip at AttackSpeed 2 locks
                // the timer for 0.4 s.
                _timer.Run(_meleeAnimation.length / _meleeAnimation.speed);
                IsPerformingAttack = true;

                Singleton.GameEvents.OnWeaponShot.Invoke(_owner, this, 1);
                if (ShotSound.Length > 0)
                {
                    SoundManager.PlayExclusive(ShotSound, _meleeWeapondamager.transform.position, 5.0f, 25.0f);
                }

                _meleeWeapondamager.OnAttack();
                _loopIndex++;
            }
            else if (_owner.WantToShoot)
            {
                // Compose into "on" state that has landed
                _meleeAnimation.time = 0.0f;
                // Holding the attack while idle freezes the clip at its first frame at full
                // weight.
                _meleeAnimation.speed = 0.0f;
                _owner.animation.Blend(_meleeAnimation.name, 1.0f);
            }
            // Idle
            else
            {
                // When the owner neither attacks nor wants to, the clip is frozen at frame 0 and
                // faded to weight 0.
                _meleeAnimation.time = 0.0f;
                _meleeAnimation.speed = 0.0f;
                _owner.animation.Blend(_meleeAnimation.name, 0.0f);
            }
        }
    }

    // -------------------------------------------------------------------------------

    public override void ResetAnimations()
    {
        if (_meleeAnimation != null)
        {
            // A zero fade time removes both clips at once; the leg clip is assumed to be set
            // whenever the main clip is.
            _owner.animation.Blend(_meleeAnimation.name, 0.0f, 0.0f);
            _owner.animation.Blend(_meleeAnimationLeg.name, 0.0f, 0.0f);
        }
    }


	public override MeleeWeapon IsMeleeWeapon()
	{
		return this;
	}
}
