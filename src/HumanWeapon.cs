/*
 * Shows a character's current weapon and plays its visual side effects. When the inventory
 * switches weapons, the model prefab is instantiated and split into named parts (weapon and
 * magazine, plus a second pair for dual wield) that are snapped onto same-named dummies in the
 * character, with barrel transforms kept for GetBarrel. Animation events, added once to the
 * reload, throw and shotgun clips, call back into this component at set frames to drop a physics
 * copy of a magazine, show the new one, chamber a shell, or hide the weapon and launch a thrown
 * item. A MotionCapture on each magazine gives a dropped copy its starting velocity, and one on
 * the right hand bone gives the throw origin.
 */
using UnityEngine;
using System;

public class HumanWeapon : MonoBehaviourAndLog
{
    /// <summary>
    /// Default horizontal throw speed, and also the cap on an auto-aimed one.
    /// </summary>
    private const float HorizontalThrowVel = 15;
    /// <summary>
    /// Upward speed as a fraction of the horizontal one: at 15 the throw gets 3 upward.
    /// </summary>
    private const float VerticalThrowRatio = 0.2f;
    private const float ThrowDistanceToVelocityRatio = 1.5f;

	/// <summary>
	/// Parts 1 serve the main or only hand, parts 2 the second hand of a dual wield; all are
	/// cleared when the weapon changes.
	/// </summary>
	GameObject m_weaponModel1;
	GameObject m_weaponModel2;
	
	GameObject m_magazineModel1;
	GameObject m_magazineModel2;
	
	GameObject m_barrel1;
	GameObject m_barrel2;

	
	/// <summary>
	/// Added to the magazine parts so a dropped copy inherits their motion.
	/// </summary>
	MotionCapture m_magazine1MC;
	MotionCapture m_magazine2MC;

	MotionCapture m_rightHandMC;

	Weapon m_weapon;

    /// <summary>
    /// Needs a child named Bip01R_hand_Bone; the MotionCapture added there is the release point for
    /// thrown objects.
    /// </summary>
    void Awake() {
        m_rightHandMC = Util.FindChildInHierarchy(this, "Bip01R_hand_Bone").AddComponent<MotionCapture>();
        LogTo("Char.Human.HumanWeapon");
    }

    /// <summary>
    /// Counts started instances; only the first adds the animation events, so each event is added
    /// to its clip once and not duplicated by later characters.
    /// </summary>
    static int g_AnimationEventListeners = 0;
    /// <summary>
    /// Builds the model of the inventory's current weapon at start, which needs a Human component
    /// with an Inventory on this object.
    /// </summary>
    void Start() {
        SetupAnimationEvents();

        InstantiateWeaponModel(GetComponent<Human>().Inventory.Weapon);
    }

    void OnDestroy() {
    }

    void SetupAnimationEvents() {
        g_AnimationEventListeners ++;
        if (g_AnimationEventListeners > 1) return;

        // Times are in seconds, mostly written as frame over 30, e.g. 13/30 ≈ 0.43 s. The int
        // parameter picks the handler step: for carbine and ams reloads 0 drops the magazine and 1
        // shows the new one.
        AnimationEvent animEvent1 = new AnimationEvent();
        animEvent1.functionName = "OnReloadingAnimationEvent";
        animEvent1.time = 0.6f;
        animEvent1.intParameter = 0;
        animation["carbine_reload"].clip.AddEvent(animEvent1);

        AnimationEvent animEvent2 = new AnimationEvent();
        animEvent2.functionName = "OnReloadingAnimationEvent";
        animEvent2.time = 1.1f;
        animEvent2.intParameter = 1;
        animation["carbine_reload"].clip.AddEvent(animEvent2);

        // Pistol reloads alternate hands: 0 and 1 for the first magazine, 2 and 3 for the second,
        // matching the DualWield branch of OnReloadingAnimationEvent.
        AnimationEvent animEvent3 = new AnimationEvent();
        animEvent3.functionName = "OnReloadingAnimationEvent";
        animEvent3.time = 13.0f / 30.0f;
        animEvent3.intParameter = 0;
        animation["pistols_reload"].clip.AddEvent(animEvent3);

        AnimationEvent animEvent4 = new AnimationEvent();
        animEvent4.functionName = "OnReloadingAnimationEvent";
        animEvent4.time = 22.0f / 30.0f;
        animEvent4.intParameter = 1;
        animation["pistols_reload"].clip.AddEvent(animEvent4);

        AnimationEvent animEvent5 = new AnimationEvent();
        animEvent5.functionName = "OnReloadingAnimationEvent";
        animEvent5.time = 39.0f / 30.0f;
        animEvent5.intParameter = 2;
        animation["pistols_reload"].clip.AddEvent(animEvent5);

        AnimationEvent animEvent6 = new AnimationEvent();
        animEvent6.functionName = "OnReloadingAnimationEvent";
        animEvent6.time = 52.0f / 30.0f;
        animEvent6.intParameter = 3;
        animation["pistols_reload"].clip.AddEvent(animEvent6);

        AnimationEvent animEvent7 = new AnimationEvent();
        animEvent7.functionName = "OnReloadingAnimationEvent";
        animEvent7.time = 0.6f;
        animEvent7.intParameter = 0;
        animation["ams_reload"].clip.AddEvent(animEvent7);

        AnimationEvent animEvent8 = new AnimationEvent();
        animEvent8.functionName = "OnReloadingAnimationEvent";
        animEvent8.time = 1.1f;
        animEvent8.intParameter = 1;
        animation["ams_reload"].clip.AddEvent(animEvent8);

        // Throw steps: 0 at the start hides the held weapon, 1 at 0.2 s releases the projectile, 2
        // at 1 s shows the weapon again.
        AnimationEvent animThrowStartEvent = new AnimationEvent();
        animThrowStartEvent.functionName = "OnThrowAnimationEvent";
        animThrowStartEvent.time = 0.0f;
        animThrowStartEvent.intParameter = 0;
        animation["throw"].clip.AddEvent(animThrowStartEvent);

        AnimationEvent animThrowEvent = new AnimationEvent();
        animThrowEvent.functionName = "OnThrowAnimationEvent";
        animThrowEvent.time = 6.0f / 30.0f;
        animThrowEvent.intParameter = 1;
        animation["throw"].clip.AddEvent(animThrowEvent);

        AnimationEvent animThrowEndEvent = new AnimationEvent();
        animThrowEndEvent.functionName = "OnThrowAnimationEvent";
        animThrowEndEvent.time = 1.0f;
        animThrowEndEvent.intParameter = 2;
        animation["throw"].clip.AddEvent(animThrowEndEvent);

        // Fires 19/30 s into the shotgun shot to play the chambering sound.
        AnimationEvent animShotgunChamberEvent = new AnimationEvent();
        animShotgunChamberEvent.functionName = "OnChamberShell";
        animShotgunChamberEvent.time = 19.0f / 30.0f;
        animShotgunChamberEvent.intParameter = 0;
        animation["shotgun_shoot"].clip.AddEvent(animShotgunChamberEvent);

        // Launcher reloads call with 1 first to show the magazine, then with 0 later to hide it
        // and show dummy ammo; the Arbalest reload reuses the same handler.
        AnimationEvent rpgReload1 = new AnimationEvent();
        rpgReload1.functionName = "OnLauncherReloadingEvent";
        rpgReload1.time = 8.0f/30.0f;
        rpgReload1.intParameter = 1;
        animation["rpg_reload"].clip.AddEvent(rpgReload1);

        AnimationEvent rpgReload2 = new AnimationEvent();
        rpgReload2.functionName = "OnLauncherReloadingEvent";
        rpgReload2.time = 44.0f/30.0f;
        rpgReload2.intParameter = 0;
        animation["rpg_reload"].clip.AddEvent(rpgReload2);

        AnimationEvent rpgReload3 = new AnimationEvent();
        rpgReload3.functionName = "OnLauncherReloadingEvent";
        rpgReload3.time = 19.0f/30.0f;
        rpgReload3.intParameter = 1;
        animation["Arbalest_reload"].clip.AddEvent(rpgReload3);

        AnimationEvent rpgReload4 = new AnimationEvent();
        rpgReload4.functionName = "OnLauncherReloadingEvent";
        rpgReload4.time = 45.0f/30.0f;
        rpgReload4.intParameter = 0;
        animation["Arbalest_reload"].clip.AddEvent(rpgReload4);
    }

    void Update() {
    }

    /// <summary>
    /// Receives the OnSwitchWeapon message sent by HumanInventory.SetCurrentSlot. The previous
    /// weapon is saved before the model swap so analytics can name both.
    /// </summary>
    public void OnSwitchWeapon(Weapon weapon) {
        Weapon prevWeapon = m_weapon;

        InstantiateWeaponModel(weapon);

        // Launcher-type weapons hide the magazine model and show dummy ammo only while the clip is
        // loaded.
        if (weapon.AnimationPrefix == "rpg") {
            HideAmmoClip(m_magazineModel1);
            weapon.SendMessage("ShowDummyAmmo", weapon.GetAmmoInClip() > 0);
        }


        if (GetComponent<Player>()) {
            SoundManager.PlayExclusive("Evelyn/Evelyn_weapon_change", false);
        }

        // Skipped on the first equip, when there was no previous weapon. With no mission at the
        // current location the log uses Story1 and index -1.
        if (weapon != null && prevWeapon != null) {
            Mission.Type missionType = Mission.Type.Story1;
            int missionIndex = -1;
            if (Singleton.PlayerData.HasMission(Singleton.PlayerData.CurrentLocation)) {
                missionIndex = Singleton.PlayerData.GetMission(Singleton.PlayerData.CurrentLocation);
                missionType = Singleton.GameData.Missions[missionIndex].Type;
            }
            if (weapon.Owner is Player) {
                GameAnalytics.CacheLogWeaponSwitched(missionType, missionIndex, Singleton.PlayerData.Level, weapon.gameObject.name, prevWeapon.gameObject.name);
            }
        }
    }

    /// <summary>
    /// Tears down the old parts before building new ones; the old weapon gets OnHide first and the
    /// new one OnDraw last, even when it has no model.
    /// </summary>
    void InstantiateWeaponModel(Weapon weapon) {
        // hide current weapon
        if (m_weapon) {
            m_weapon.OnHide();
        }

        // destroy current models
        m_barrel1 = null;
        m_barrel2 = null;
        if (m_weaponModel1) {
            Destroy(m_weaponModel1);
        }
        if (m_weaponModel2) {
            Destroy(m_weaponModel2);
        }
        if (m_magazineModel1) {
            Destroy(m_magazineModel1);
        }
        if (m_magazineModel2) {
            Destroy(m_magazineModel2);
        }
        m_magazine1MC = null;
        m_magazine2MC = null;

        // set weapon object
        m_weapon = weapon;

        GetComponent<HumanAnimation>().SetWeapon(weapon);

        // instantiate model and connect to player
        if (weapon && weapon.Model) {
            // The prefab is instantiated whole, its parts are moved onto the character, and the
            // remainder is destroyed; a part with no matching dummy on either side stays in the
            // temporary model and goes with it.
            GameObject tempModel = weapon.InstantiateModel();

            MeshRenderer[] meshRenderers = tempModel.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer renderer in meshRenderers) {
                renderer.useLightProbes = true;
            }

            // OneHanded and TwoHanded attach the same parts; DualWield adds the second weapon and
            // magazine. The barrel is looked up on the weapon part first and on the magazine when
            // the weapon part has none.
            switch (weapon.Operation) {
                case Weapon.OperationType.OneHanded: {
                        m_weaponModel1 = ConnectWeaponModel("weapon1", tempModel);
                        m_magazineModel1 = ConnectWeaponModel("magazine1", tempModel);
                        if (m_magazineModel1) {
                            m_magazine1MC = m_magazineModel1.AddComponent<MotionCapture>();
                        }

                        m_barrel1 = Util.FindChildInHierarchy(m_weaponModel1, "barrel1");
                        m_barrel1 = m_barrel1 ? m_barrel1 : Util.FindChildInHierarchy(m_magazineModel1, "barrel1");
                    }
                    break;

                case Weapon.OperationType.TwoHanded: {
                        m_weaponModel1 = ConnectWeaponModel("weapon1", tempModel);
                        m_magazineModel1 = ConnectWeaponModel("magazine1", tempModel);
                        if (m_magazineModel1) {
                            m_magazine1MC = m_magazineModel1.AddComponent<MotionCapture>();
                        }

                        m_barrel1 = Util.FindChildInHierarchy(m_weaponModel1, "barrel1");
                        m_barrel1 = m_barrel1 ? m_barrel1 : Util.FindChildInHierarchy(m_magazineModel1, "barrel1");
                    }
                    break;

                case Weapon.OperationType.DualWield: {
                        m_weaponModel1 = ConnectWeaponModel("weapon1", tempModel);
                        m_magazineModel1 = ConnectWeaponModel("magazine1", tempModel);
                        if (m_magazineModel1) {
                            m_magazine1MC = m_magazineModel1.AddComponent<MotionCapture>();
                        }

                        m_barrel1 = Util.FindChildInHierarchy(m_weaponModel1, "barrel1");
                        m_barrel1 = m_barrel1 ? m_barrel1 : Util.FindChildInHierarchy(m_magazineModel1, "barrel1");

                        m_weaponModel2 = ConnectWeaponModel("weapon2", tempModel);
                        m_magazineModel2 = ConnectWeaponModel("magazine2", tempModel);
                        if (m_magazineModel2) {
                            m_magazine2MC = m_magazineModel2.AddComponent<MotionCapture>();
                        }

                        m_barrel2 = Util.FindChildInHierarchy(m_weaponModel2, "barrel2");
                        m_barrel2 = m_barrel2 ? m_barrel2 : Util.FindChildInHierarchy(m_magazineModel2, "barrel2");
                    }
                    break;
            }

            if (m_weaponModel1) {
                Singleton.Visual.ShowOutline(m_weaponModel1, Color.black, 2.0f);
            }
            if (m_weaponModel2) {
                Singleton.Visual.ShowOutline(m_weaponModel2, Color.black, 2.0f);
            }

            // Called after the parts have been reparented, so the weapon receives the pieces that
            // stay on the character.
            weapon.SetupModel(m_weaponModel1, m_weaponModel2);

            // Destroying the leftover template leaves the connected parts in place, since
            // ConnectWeaponModel moved them out of it.
            Destroy(tempModel);

            // DontRequireReceiver lets characters with no draw-animation handler take the message
            // silently.
            gameObject.SendMessage("OnPlayDrawAnimation", weapon, SendMessageOptions.DontRequireReceiver);
        }

        // show new weapon
        if (m_weapon) {
            m_weapon.OnDraw();
        }
    }

    /// <summary>
    /// Finds a child with the same name in the model and in the character. If both exist, the part
    /// takes the dummy's world position and rotation and is then parented to it, so it follows that
    /// dummy; otherwise returns null.
    /// </summary>
    GameObject ConnectWeaponModel(string dummyName, GameObject source) {
        GameObject part = Util.FindChildInHierarchy(source, dummyName);
        GameObject receiver = Util.FindChildInHierarchy(gameObject, dummyName);
        if (part && receiver) {
            part.transform.position = receiver.transform.position;
            part.transform.eulerAngles = receiver.transform.eulerAngles;
            part.transform.parent = receiver.transform;

            return part;
        }

        return null;
    }

    /// <summary>
    /// Only the first renderer found triggers the copy, so at most one physics magazine spawns, its
    /// box collider sized from that renderer's bounds and pushed forward by half its depth. The
    /// copy starts with the held magazine's velocity and spin and is handed to the ragdoll manager;
    /// the held magazine's renderers are then hidden until ShowAmmoClip. With no renderers, nothing
    /// is spawned or hidden.
    /// </summary>
    void AnimateAmmoClip(GameObject ammoClipObject, MotionCapture motion) {
        MeshRenderer[] meshRenderers = ammoClipObject.GetComponentsInChildren<MeshRenderer>();
        GameObject clip = null;
        foreach (MeshRenderer renderer in meshRenderers) {
            if (clip == null) {
                clip = Instantiate(ammoClipObject) as GameObject;
                clip.transform.parent = null;
                clip.transform.position = ammoClipObject.transform.position;
                clip.transform.eulerAngles = ammoClipObject.transform.eulerAngles;
                // Parented to the scene's ragdoll group rather than the hand, so it falls freely.
                clip.transform.parent = Scene.Groups.Ragdolls;
                clip.AddComponent<Rigidbody>();
                clip.AddComponent<BoxCollider>();

                clip.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Continuous;
                clip.GetComponent<Rigidbody>().velocity = motion.Velocity();
                clip.GetComponent<Rigidbody>().angularVelocity = motion.AngularVelocity();
                clip.GetComponent<BoxCollider>().extents = renderer.bounds.extents;
                clip.GetComponent<BoxCollider>().center += Vector3.forward * renderer.bounds.extents.z * 0.5f;
                clip.GetComponent<BoxCollider>().material.bounciness = 0.1f;
                clip.GetComponent<BoxCollider>().material.dynamicFriction = 0.9f;
                clip.GetComponent<BoxCollider>().material.bounceCombine = PhysicMaterialCombine.Minimum;
                clip.GetComponent<BoxCollider>().material.frictionCombine = PhysicMaterialCombine.Minimum;
                clip.layer = Const.LayerRagdoll;

                Singleton.Visual.HideOutline(clip);

                RagdollManager.instance.Manage(clip);
            }
        }
        foreach (MeshRenderer renderer in meshRenderers) {
            renderer.enabled = false;
        }
    }

    void HideAmmoClip(GameObject ammoClipObject) {
        MeshRenderer[] meshRenderers = ammoClipObject.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer renderer in meshRenderers) {
            renderer.enabled = false;
        }
    }

    void ShowAmmoClip(GameObject ammoClipObject) {
        MeshRenderer[] meshRenderers = ammoClipObject.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer renderer in meshRenderers) {
            renderer.enabled = true;
        }
    }

    /// <summary>
    /// Steps come from the int parameters set in SetupAnimationEvents, and the branch follows the
    /// inventory's current weapon; OneHanded and TwoHanded ignore steps 2 and 3.
    /// </summary>
    void OnReloadingAnimationEvent(int state) {
        switch (GetComponent<Human>().Inventory.Weapon.Operation) {
            case Weapon.OperationType.OneHanded:
            case Weapon.OperationType.TwoHanded:
                switch (state) {
                    case 0: AnimateAmmoClip(m_magazineModel1, m_magazine1MC); break;
                    case 1: ShowAmmoClip(m_magazineModel1); break;
                }
                break;
            case Weapon.OperationType.DualWield:
                switch (state) {
                    case 0: AnimateAmmoClip(m_magazineModel1, m_magazine1MC); break;
                    case 1: ShowAmmoClip(m_magazineModel1); break;
                    case 2: AnimateAmmoClip(m_magazineModel2, m_magazine2MC); break;
                    case 3: ShowAmmoClip(m_magazineModel2); break;
                }
                break;
        }
    }

    void OnLauncherReloadingEvent(int state) {
        switch (state) {
            case 0:
                HideAmmoClip(m_magazineModel1);
                BroadcastMessage("ShowDummyAmmo", true);
                break;
            case 1: 
                ShowAmmoClip(m_magazineModel1); 
                break;
        }
    }

    /// <summary>
    /// Returns a flat aim direction and, through throwVel, a speed. Each enemy is aimed at one unit
    /// above it plus half a second of its nav velocity; enemies with an obstacle between hand and
    /// that point are skipped. Within coneAngle of the flattened camera direction, the lowest angle
    /// times distance wins, setting throwVel to 1.5 times the distance. E.g. 8 m at angle 10 scores
    /// 80, 20 m at angle 3 scores 60, so the second wins with 30, later capped at 15. With no match
    /// the camera direction and 15 remain.
    /// </summary>
    private Vector3 AimThrow(Vector3 coneAxis, float coneAngle, out float throwVel) {
        throwVel = HorizontalThrowVel;
        Vector3 dir = new Vector3(coneAxis.x, 0 , coneAxis.z );
        dir.Normalize();
        
        float angle = coneAngle;
        Vector3 aimDir = dir;
        float minAngle = float.PositiveInfinity;
        float minDistance = float.PositiveInfinity;
        foreach (Unit enemy in Scene.Enemies) {
            NavMeshAgent navAgent = enemy.GetComponent<NavMeshAgent>();
            Vector3 enemyPos = enemy.transform.position;
            Vector3 enemyVel = navAgent ? navAgent.velocity : Vector3.zero;

            Vector3 targetPos = enemyPos + Vector3.up + 0.5f*enemyVel;
            Vector3 deltaPos = targetPos - m_rightHandMC.GetPosition();
            RaycastHit[] hits = Physics.RaycastAll(m_rightHandMC.GetPosition(), deltaPos.normalized, deltaPos.magnitude, Const.LayerMaskObstacles);
            if(hits.Length > 0) {
                continue;
            }
            
            // Height is dropped so angle and distance are measured in the ground plane.
            deltaPos.y = 0;
            float deltaMagnitude = deltaPos.magnitude;
            deltaPos *= 1/deltaMagnitude;
            
            float deltaAngle = Mathf.Abs(Firearm.GetAngle(dir, deltaPos, Vector3.up));
            
            if (deltaAngle < angle && deltaAngle*deltaMagnitude < minAngle*minDistance) {
                throwVel = deltaMagnitude*1.5f;
                minAngle = deltaAngle;
                minDistance = deltaMagnitude;
                aimDir = deltaPos;
            }
        }

        return aimDir;
    }

    void OnThrowAnimationEvent(int state) {
        switch (state) {
            case 0:
                Util.SetGameObjectVisible(m_weaponModel1, false);
                if (m_magazineModel1) {
                    Util.SetGameObjectVisible(m_magazineModel1, false);
                }
                break;
            case 1:
                GameObject objectToThrow = GetComponent<Human>().ObjectToThrow;
                Consumable consumableToThrow = GetComponent<Human>().ConsumableToThrow;
                
                float throwVel = HorizontalThrowVel;
                Vector3 aimDirection = Scene.MainCamera.transform.forward;
                ExplosiveProjectile explosiveProjectile = objectToThrow.GetComponent<ExplosiveProjectile>();
                // Auto-aim applies only to explosive projectiles that allow it, and never in a
                // survival-gates mission.
                if (explosiveProjectile && explosiveProjectile.AutoAiming && !Scene.Mission.IsSurvivalGates()) {
                    aimDirection = AimThrow(Scene.MainCamera.transform.forward, Scene.MainCamera.fov / 2, out throwVel);
                    // Auto-aim can only slow the throw: near enemies get a softer toss, far ones
                    // the normal 15.
                    throwVel = (throwVel > HorizontalThrowVel) ? HorizontalThrowVel : throwVel;
                }

                // Launches from the right hand with the horizontal speed along the aim plus 0.2 of
                // it upward, e.g. 15 forward and 3 up.
                GameObject projectileObject = AbstractProjectile.Create(GetComponent<Human>().ObjectToThrow, m_rightHandMC.GetPosition(),
                    aimDirection * throwVel + Vector3.up * throwVel * VerticalThrowRatio, GetComponent<Human>(), consumableToThrow);
                projectileObject.rigidbody.angularVelocity = new Vector3(Util.Range(-10, 10), 0, Util.Range(-10, 10));

                break;
            case 2:
                Util.SetGameObjectVisible(m_weaponModel1, true);
                if (m_magazineModel1) {
                    Util.SetGameObjectVisible(m_magazineModel1, true);
                }
                break;
        }
    }

    /// <summary>
    /// Plays only when a shell remains to chamber; with no barrel found GetBarrel falls back to the
    /// character's own position.
    /// </summary>
    private void OnChamberShell(int state) {
        if (m_weapon && m_weapon.GetAmmoInClip() > 0) {
            SoundManager.Play("shotgun_reload_end", GetBarrel(0).position, 5, 25);
        }
    }


    /// <summary>
    /// Toggles all four parts with their children; parts that do not exist are skipped.
    /// </summary>
    public void ShowWeapon(bool show) {
        if (m_weaponModel1) {
            m_weaponModel1.SetActiveRecursively(show);
        }
        if (m_weaponModel2) {
            m_weaponModel2.SetActiveRecursively(show);
        }
        if (m_magazineModel1) {
            m_magazineModel1.SetActiveRecursively(show);
        }
        if (m_magazineModel2) {
            m_magazineModel2.SetActiveRecursively(show);
        }
    }

    /// <summary>
    /// 0 is the first hand, 1 the second; a missing barrel or any other index gives the character's
    /// own transform, so callers always get a position.
    /// </summary>
    public Transform GetBarrel(int weaponIndex) {
        switch (weaponIndex) {
            case 0: return m_barrel1 ? m_barrel1.transform : transform;
            case 1: return m_barrel2 ? m_barrel2.transform : transform;
        }
        return transform;
    }
}
