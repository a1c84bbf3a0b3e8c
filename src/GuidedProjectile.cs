/*
 * Steers a projectile toward enemies while it flies. Awake decides once per projectile whether to
 * aim at the head or at a random height. Each physics step after GuidanceTimeout, FixedUpdate
 * picks the enemy nearest the nose, turns toward it by a limited angle and may bend the velocity
 * to match, then hands over to the base step.
 */
using UnityEngine;

public class GuidedProjectile : AbstractProjectile
{
	public bool GuidanceEnabled = true;
	public float GuidanceBearing = 0.707f;
	public float GuidanceTimeout;
	public float GuidanceAngularVel = 90.0f;
	public bool GuidanceUseDynamicAngularVel;
	public float GuidancePrecisionOverRealism;
	public float GuidanceToHeadChance = 50.0f;
	protected bool _guidanceToHead;
	
	protected float _guidanceToPartialHeight = 0.5f;
	
	protected override void Awake()
	{
		_guidanceToHead = Util.Chance(GuidanceToHeadChance);
		// The fallback aim point is a random height between half and three quarters of the target.
		_guidanceToPartialHeight = Util.Range(0.5f, 0.75f);
		base.Awake();
	}
	
	protected Vector3 GetTargetPosition(Unit enemy)
	{
		return enemy.HeadHitzone && _guidanceToHead ? enemy.HeadHitzone.transform.position : enemy.PartialHeight(_guidanceToPartialHeight);
	}
	
	protected override void FixedUpdate()
	{
		if (GuidanceEnabled && Active && LifeTime > GuidanceTimeout)
		{
			Unit locked = null;
			// Only enemies whose direction has a cosine with forward above GuidanceBearing can be
			// locked; 0.707 is a cone of about 45 degrees. The most centred enemy wins.
			float lockedBearing = GuidanceBearing;
			Vector3 lockedDir = transform.forward;
			
			foreach(Unit enemy in Scene.Enemies)
			{
				if (!enemy)
					continue;

				Vector3 enemyPos = GetTargetPosition(enemy);
				Vector3 enemyDir = (enemyPos - transform.position).normalized;
				
				float enemyBearing = Vector3.Dot(enemyDir, transform.forward);
				if (enemyBearing > lockedBearing)
				{
					locked = enemy;
					lockedBearing = enemyBearing;
					lockedDir = enemyDir;
				}
			}
			
			if (locked)
			{
				float currAngularVel = GuidanceAngularVel;
				if (GuidanceUseDynamicAngularVel)
				{
					// Turn rate rises from GuidanceAngularVel to 1440 degrees per second as the
					// target gets closer than one second of flight. At speed 30 and 15 units away,
					// t is 0.5, giving 720 + 45 = 765.
					const float minDistance = 0;
					float maxDistance = rigidbody.velocity.magnitude;
					float maxAngularVel = 4.0f*360;
					float minAngularVel = GuidanceAngularVel;
					float distanceToTarget = (GetTargetPosition(locked) - transform.position).magnitude;
					distanceToTarget = Mathf.Clamp01((distanceToTarget - minDistance) / (maxDistance - minDistance));
					currAngularVel = maxAngularVel * (1.0f - distanceToTarget) + minAngularVel * (distanceToTarget);
				}

				Vector3 axis = Vector3.Cross(transform.forward, lockedDir);
				float angleToTurn = Firearm.GetAngle(transform.forward, lockedDir, axis);
				float turnByAngle = Mathf.Sign(angleToTurn) * currAngularVel * Time.fixedDeltaTime;
				// The step is capped at the remaining angle, so the nose does not swing past the
				// target.
				if (Mathf.Abs(turnByAngle) > Mathf.Abs(angleToTurn))
				{
					turnByAngle = angleToTurn;
				}
				transform.Rotate(axis, turnByAngle, Space.World);
				
				// tune projectile's trajectory:
				if( GuidancePrecisionOverRealism > 0.0f )
				{
					// Blends the velocity direction toward the nose by
					// GuidancePrecisionOverRealism while keeping the speed, so 1 flies exactly
					// where it points.
					Vector3 velDir = (rigidbody.velocity.normalized * (1.0f - GuidancePrecisionOverRealism) + transform.forward * GuidancePrecisionOverRealism ).normalized;
					rigidbody.velocity = velDir * rigidbody.velocity.magnitude;
				}
			}
		}
		
		base.FixedUpdate();
	}
	
	/// <summary>
	/// An empty hook that a launcher calls after spawning.
	/// </summary>
	public virtual void InitiateGuidance(GameObject shootingToObject, Vector3 shootingTo)
	{
	}
}
