/*
 * Cuts a ragdoll character apart at its configured head, hand, leg and spine bones.
 * Dismember(bone, mode) picks the branch whose bone field matches the given bone. It can spawn a
 * loose limb, which is a clone of the head or a limb prefab given the body's texture, and hand it
 * to RagdollManager. It also strips physics components from the cut hierarchy and adds the bone to
 * a list that LateUpdate shrinks to near-invisible scale every frame. Each handled bone field is
 * then set to null, so a bone is cut at most once. FixedUpdate separately caps limb speeds during
 * slow motion.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Dismemberment : MonoBehaviour
{
	/// <summary>
	/// Placement only affects Awake, which precomputes limb-to-root matrices unless Simple is
	/// chosen.
	/// </summary>
	public enum Placement
	{
		Simple,
		LimbToBone,
		LimbToRoot,
	}

	/// <summary>
	/// HideBone only hides the bone, while HideBoneAndClonePrefab also spawns a loose copy of the
	/// limb. The spine branch ignores the mode.
	/// </summary>
	public enum Mode
	{
		HideBone,
		HideBoneAndClonePrefab,
	}

	public Placement PrefabPlacement = Placement.Simple; // работает только при Awake
	public GameObject HeadBone; // Bip01 Head
	public GameObject LeftHandBone; // Bip01 L Hand
	public GameObject LeftHandPrefab; // parts/left_hand_cut
	public GameObject RightHandBone; // Bip01 R Hand
	public GameObject RightHandPrefab; // parts/right_hand_cut
	public GameObject LeftLegBone; // Bip01 L Thigh
	public GameObject LeftLegPrefab; // parts/left_leg_cut
	public GameObject RightLegBone; // Bip01 R Thigh
	public GameObject RightLegPrefab; // parts/right_leg_cut
	public GameObject SpineBone; // Bip01 Spine
	private Rigidbody _rootRigidbody;
	private float _lifetime = 0;
	private Vector3[] _vels;
	private Rigidbody[] _limbs;
	// for simple version
	private Matrix4x4 _leftHandMeshToRoot = Matrix4x4.identity;
	private Matrix4x4 _rightHandMeshToRoot = Matrix4x4.identity;
	private Matrix4x4 _leftLegMeshToRoot = Matrix4x4.identity;
	private Matrix4x4 _rightLegMeshToRoot = Matrix4x4.identity;
	// for inert version
	private Matrix4x4 _leftHandMeshToBone = Matrix4x4.identity;
	private Matrix4x4 _rightHandMeshToBone = Matrix4x4.identity;
	private Matrix4x4 _leftLegMeshToBone = Matrix4x4.identity;
	private Matrix4x4 _rightLegMeshToBone = Matrix4x4.identity;
	private List<Transform> _hidingBones = new List<Transform>(); // скрытые кости
	// helpers
	public static float InvisibleScale = 0.005f;
	/// <summary>
	/// Hidden bones are scaled to 0.005 of their size. DismemberedJointScale is the inverse, 200,
	/// and a child at that scale under such a bone has unit world scale.
	/// </summary>
	public static Vector3 InvisibleBoneScale = Vector3.one * InvisibleScale;
	public static Vector3 DismemberedJointScale = Vector3.one * 1/InvisibleScale;

	// http://answers.unity3d.com/answers/297494/view.html
	public static Quaternion QuaternionFromMatrix(Matrix4x4 m)
	{	
		// Builds a rotation from the upper 3×3 of a transform matrix. Each component's magnitude
		// comes from the diagonal, clamped at zero before the square root. x, y and z take their
		// signs from differences of opposite off-diagonal entries, and w stays non-negative.
		Quaternion q = new Quaternion();
		q.w = Mathf.Sqrt( Mathf.Max( 0, 1 + m[0,0] + m[1,1] + m[2,2] ) ) / 2; 
		q.x = Mathf.Sqrt( Mathf.Max( 0, 1 + m[0,0] - m[1,1] - m[2,2] ) ) / 2; 
		q.y = Mathf.Sqrt( Mathf.Max( 0, 1 - m[0,0] + m[1,1] - m[2,2] ) ) / 2; 
		q.z = Mathf.Sqrt( Mathf.Max( 0, 1 - m[0,0] - m[1,1] + m[2,2] ) ) / 2; 
		q.x *= Mathf.Sign( q.x * ( m[2,1] - m[1,2] ) );
		q.y *= Mathf.Sign( q.y * ( m[0,2] - m[2,0] ) );
		q.z *= Mathf.Sign( q.z * ( m[1,0] - m[0,1] ) );
		return q;
	}

	/// <summary>
	/// Recursively removes the joint, rigidbody and sphere, box and capsule colliders from the
	/// object and all its descendants, so the cut part leaves ragdoll physics. A null limb is
	/// ignored.
	/// </summary>
	private void DisableLimb(GameObject limb)
	{
		if (limb)
		{
			if (limb.GetComponent<CharacterJoint>()) Destroy(limb.GetComponent<CharacterJoint>());
			if (limb.GetComponent<Rigidbody>()) Destroy(limb.GetComponent<Rigidbody>());
			if (limb.GetComponent<SphereCollider>()) Destroy(limb.GetComponent<SphereCollider>());
			if (limb.GetComponent<BoxCollider>()) Destroy(limb.GetComponent<BoxCollider>());
			if (limb.GetComponent<CapsuleCollider>()) Destroy(limb.GetComponent<CapsuleCollider>());
			
			var tr = limb.transform;
			var count = tr.GetChildCount();
			for (var i = 0; i < count; ++i) {
				DisableLimb(tr.GetChild(i).gameObject);
			}
		}
	}

	private IEnumerator DismemberCoroutine(Object parameter)
	{
		// Waits a random 0.05 to 0.1 seconds before cutting, and always spawns a loose limb.
		yield return new WaitForSeconds(Random.Range(0.05f, 0.1f));
		Dismember(parameter as GameObject, Mode.HideBoneAndClonePrefab);
	}

	private void ReplaceTexture(GameObject obj)
	{
		// Copies the main texture of the first SkinnedMeshRenderer under this body onto every
		// renderer of the spawned limb.
		var renderer = GetComponentInChildren<SkinnedMeshRenderer>();
		foreach (var _renderer in obj.GetComponentsInChildren<Renderer>())
		{
			_renderer.material.mainTexture = renderer.material.mainTexture;
		}
	}

	public void Dismember(GameObject bone)
	{
		// Starts the delayed cut by coroutine name, so the cut happens after the random delay and
		// not during this call.
		StartCoroutine("DismemberCoroutine", bone);
	}

	public void DismemberInstantly(GameObject bone)
	{
		Dismember(bone, Mode.HideBoneAndClonePrefab);
	}

	// возращает созданный prefab
	public GameObject Dismember(GameObject bone, Mode mode)
	{
		// Returns the spawned limb, or null when nothing was spawned. That covers a null bone, a
		// bone matching no field (including one already cut), HideBone mode and the spine.
		GameObject limb = null;

		if (!bone) return limb;

		var addEffects = false;
		
		if (bone == HeadBone)
		{
			if (mode == Mode.HideBoneAndClonePrefab) {
				addEffects = true;
				// The head uses no prefab. The live head object is cloned with the same pose and
				// velocity, given a per-axis spin from Util.Range(0, 1000) and extra drag, and its
				// joint is removed so it falls free.
				var clone = Object.Instantiate(HeadBone) as GameObject;
				clone.transform.parent = Scene.Groups.Ragdolls;
				clone.transform.position = HeadBone.transform.position;
				clone.transform.eulerAngles = HeadBone.transform.eulerAngles;
				clone.rigidbody.velocity = HeadBone.rigidbody.velocity;
				clone.rigidbody.angularVelocity = new Vector3(Util.Range(0, 1000), Util.Range(0, 1000), Util.Range(0, 1000));
				clone.rigidbody.angularDrag = 5.0f;
				clone.rigidbody.drag = 0.5f;
				Destroy(clone.GetComponent<CharacterJoint>());
				limb = clone;
				
				if (RagdollManager.instance)
				{
					RagdollManager.instance.Manage(clone);
				}
			}
			// The head is hidden and forgotten without DisableLimb, so its physics components stay
			// on the body.
			_hidingBones.Add(HeadBone.transform);
			HeadBone = null;
		}
		else if (bone == SpineBone)
		{
			addEffects = true;

			var impactPoint = SpineBone.transform.position;

			float impulse = 5;

			// Cutting the spine first cuts whichever hands and head are still attached, each in
			// clone mode. Each spawned part is pushed outward from the spine position with a
			// mass-relative impulse of up to 5.
			if (LeftHandBone) ApplyBlowImpulse(Dismember(LeftHandBone, Dismemberment.Mode.HideBoneAndClonePrefab), impactPoint, impulse);
			if (RightHandBone) ApplyBlowImpulse(Dismember(RightHandBone, Dismemberment.Mode.HideBoneAndClonePrefab), impactPoint, impulse);
			if (HeadBone) ApplyBlowImpulse(Dismember(HeadBone, Dismemberment.Mode.HideBoneAndClonePrefab), impactPoint, impulse);

			RagdollManager.instance.ShowDismemberedJoint(SpineBone.transform, Vector3.forward, RagdollManager.LimbType.Spine);

			_hidingBones.Add(SpineBone.transform);
			SpineBone = null;

			DisableLimb(SpineBone);

			var rigidBody = RagdollManager.GetRootRigidBody(gameObject);
			if (rigidBody)
			{
				var joints = GetComponentsInChildren<Rigidbody>(rigidBody);
				foreach (var joint in joints)
				{
					// Clears the velocity of the remaining dynamic rigidbodies so the torso stops
					// where it was cut.
					if (!joint.isKinematic) // cause err message
					{
						joint.velocity = Vector3.zero;
					}
				}

				// A FixedJoint with no connected body anchors the root rigidbody to the world.
				// Destroying it after 0.4 s holds the torso briefly and then lets it fall again.
				var tempJoint = rigidBody.gameObject.AddComponent<FixedJoint>();
				Destroy(tempJoint, 0.4f);

				if (Scene.EffectsManager)
				{
					Scene.EffectsManager.DrawHeadshot(rigidBody.transform.position);
				}
			}

			SoundManager.Play("skill_shot_2", 2000);
		}
		else if (bone == LeftHandBone)
		{
			if (mode == Mode.HideBoneAndClonePrefab)
			{
				addEffects = true;

				// All four limb branches follow one pattern. They instantiate the prefab, reskin
				// it, and place it under the ragdoll group with the bone's pose and velocity. They
				// then register it with RagdollManager when one exists.
				var clone = Object.Instantiate(LeftHandPrefab) as GameObject;
				ReplaceTexture(clone);
				clone.transform.parent = Scene.Groups.Ragdolls;
				clone.rigidbody.velocity = LeftHandBone.rigidbody.velocity;
				clone.transform.position = LeftHandBone.transform.position;
				clone.transform.eulerAngles = LeftHandBone.transform.eulerAngles;
				limb = clone;

				if (RagdollManager.instance)
				{
					RagdollManager.instance.Manage(clone);
				}
			}

			// The exposed-joint direction differs per limb: forward for the left hand, backward
			// for the right hand, and right for both legs.
			RagdollManager.instance.ShowDismemberedJoint(LeftHandBone.transform, Vector3.forward, RagdollManager.LimbType.Hand);
								
			_hidingBones.Add(LeftHandBone.transform);
			LeftHandBone = null;

			// Unity defers Destroy to the end of the frame, so the joint read below for the blood
			// position is still present after DisableLimb.
			DisableLimb(bone);
		}
		else if (bone == RightHandBone)
		{
			if (mode == Mode.HideBoneAndClonePrefab)
			{
				addEffects = true;

				var clone = Object.Instantiate(RightHandPrefab) as GameObject;
				ReplaceTexture(clone);
				clone.transform.parent = Scene.Groups.Ragdolls;
				clone.rigidbody.velocity = RightHandBone.rigidbody.velocity;
				clone.transform.position = RightHandBone.transform.position;
				clone.transform.eulerAngles = RightHandBone.transform.eulerAngles;
				limb = clone;
				
				if (RagdollManager.instance)
				{
					RagdollManager.instance.Manage(clone);
				}
			}

			RagdollManager.instance.ShowDismemberedJoint(RightHandBone.transform, -Vector3.forward, RagdollManager.LimbType.Hand);

			_hidingBones.Add(RightHandBone.transform);
			RightHandBone = null;

			DisableLimb(bone);
		}
		else if (bone == LeftLegBone)
		{
			if (mode == Mode.HideBoneAndClonePrefab)
			{
				addEffects = true;

				var clone = Object.Instantiate(LeftLegPrefab) as GameObject;
				ReplaceTexture(clone);
				clone.transform.parent = Scene.Groups.Ragdolls;
				clone.rigidbody.velocity = LeftLegBone.rigidbody.velocity;
				clone.transform.position = LeftLegBone.transform.position;
				clone.transform.eulerAngles = LeftLegBone.transform.eulerAngles;
				limb = clone;
				
				if (RagdollManager.instance)
				{
					RagdollManager.instance.Manage(clone);
				}
			}

			RagdollManager.instance.ShowDismemberedJoint(LeftLegBone.transform, Vector3.right, RagdollManager.LimbType.Leg);

			_hidingBones.Add(LeftLegBone.transform);
			LeftLegBone = null;

			DisableLimb(bone);
		}
		else if (bone == RightLegBone)
		{
			if (mode == Mode.HideBoneAndClonePrefab)
			{
				addEffects = true;

				var clone = Object.Instantiate(RightLegPrefab) as GameObject;
				ReplaceTexture(clone);
				clone.transform.parent = Scene.Groups.Ragdolls;
				clone.rigidbody.velocity = RightLegBone.rigidbody.velocity;
				clone.transform.position = RightLegBone.transform.position;
				clone.transform.eulerAngles = RightLegBone.transform.eulerAngles;
				limb = clone;

				if (RagdollManager.instance)
				{
					RagdollManager.instance.Manage(clone);
				}
			}

			RagdollManager.instance.ShowDismemberedJoint(RightLegBone.transform, Vector3.right, RagdollManager.LimbType.Leg);

			_hidingBones.Add(RightLegBone.transform);
			RightLegBone = null;

			DisableLimb(bone);
		}

		if (addEffects)
		{
			var position = bone.transform.position;
			var joint = bone.gameObject.GetComponent<CharacterJoint>();
			// The splatter sits midway between the bone and the body its joint connects to. For
			// example, a bone at (0,1,0) jointed to one at (0,2,0) bleeds at (0,1.5,0).
			if (joint) position = (position + joint.connectedBody.transform.position) / 2;

			Scene.EffectsManager.DrawBloodSplatter(position);
		}

		return limb;
	}

	/// <summary>
	/// Pushes a spawned limb away from the epicenter with half to all of massRelativeImpulse as
	/// velocity change, because the impulse is multiplied by mass. For example, 5 on a 2 kg limb
	/// gives 5 to 10 N·s, about 2.5 to 5 m/s.
	/// </summary>
	private void ApplyBlowImpulse(GameObject limb, Vector3 epicenter, float massRelativeImpulse)
	{
		if (limb && limb.rigidbody)
		{
			massRelativeImpulse = Random.Range(massRelativeImpulse * 0.5f, massRelativeImpulse);

			var renderer = limb.GetComponent<Renderer>();
			if (!renderer) renderer = limb.GetComponentInChildren<Renderer>();
			// The force acts at a random offset within the renderer's bounds extents, turned by
			// the limb's rotation, so the limb also spins. With no renderer it acts at the limb's
			// origin.
			var randomHit = Vector3.zero;
			if (renderer)
			{
				var extents = renderer.bounds.extents;
				randomHit.x = Random.Range(-extents.x, extents.x);
				randomHit.y = Random.Range(-extents.y, extents.y);
				randomHit.z = Random.Range(-extents.z, extents.z);
				randomHit = limb.transform.TransformDirection(randomHit);
			}

			var impulse = (limb.transform.position - epicenter).normalized * massRelativeImpulse * limb.rigidbody.mass;

			limb.rigidbody.AddForceAtPosition(
				impulse,
				limb.transform.position + randomHit,
				ForceMode.Impulse
			);
		}
	}

	// Awake is called when the script instance is being loaded
	void Awake()
	{
		// Caches every rigidbody under the body before any cut. Cut bones later lose their
		// rigidbodies, and the null checks in FixedUpdate skip those entries.
		_limbs = GetComponentsInChildren<Rigidbody>();

		if (PrefabPlacement != Placement.Simple)
		{
			// For LimbToBone and LimbToRoot, each limb bone's local-to-world matrix is combined
			// with the root's world-to-local matrix, which gives the bone's pose in root space at
			// load. The mesh-to-bone matrices start as copies of these.
			_rootRigidbody = RagdollManager.GetRootRigidBody(gameObject);

			_leftHandMeshToRoot = _rootRigidbody.transform.worldToLocalMatrix * LeftHandBone.transform.localToWorldMatrix;
			_leftLegMeshToRoot = _rootRigidbody.transform.worldToLocalMatrix * LeftLegBone.transform.localToWorldMatrix;
			_rightHandMeshToRoot = _rootRigidbody.transform.worldToLocalMatrix * RightHandBone.transform.localToWorldMatrix;
			_rightLegMeshToRoot = _rootRigidbody.transform.worldToLocalMatrix * RightLegBone.transform.localToWorldMatrix;
		
			_leftHandMeshToBone = _leftHandMeshToRoot;
			_leftLegMeshToBone = _leftLegMeshToRoot;
			_rightHandMeshToBone = _rightHandMeshToRoot;
			_rightLegMeshToBone = _rightLegMeshToRoot;
		}
	}

	// Use this for initialization
	void Start()
	{
		// Registers the whole body with RagdollManager when one exists.
		if (RagdollManager.instance)
		{
			RagdollManager.instance.Manage(gameObject);
		}
	}

	// FixedUpdate is called every fixed framerate frame, if the Behaviour is enabled
	void FixedUpdate()
	{
		_lifetime += Time.fixedDeltaTime;

		if (TimeControl.Scale <= 0.5f)
		{
			// sticking limbs never work properly (limb jumps to point on movement)
			// so slowmo break limb cause look of nice slowmo

			if (_lifetime >= 0.5f)
			{
				// Half a second into the body's life, the first slow-motion fixed step records
				// each dynamic limb's velocity. Kinematic or missing limbs keep a zero entry.
				if (_vels == null)
				{
					_vels = new Vector3[_limbs.Length];

					for (var i = 0; i < _limbs.Length; ++i)
					{
						if (_limbs[i] && !_limbs[i].isKinematic)
						{
							_vels[i] = _limbs[i].velocity;
						}
					}
				}

				for (var i = 0; i < _limbs.Length; ++i)
				{
					// Each awake dynamic limb's speed is capped at its recorded speed, and the
					// record follows the speed down. If the record is 4 m/s and the limb moves at
					// 6, it is set to 4 along the new direction. If it moves at 3, 3 becomes the
					// new cap.
					if (!_limbs[i] || _limbs[i].isKinematic || _limbs[i].IsSleeping()) continue;
					var vel = _limbs[i].velocity;

					if (vel.sqrMagnitude > _vels[i].sqrMagnitude)
					{
						_limbs[i].velocity = vel.normalized * _vels[i].magnitude;
					}
					else
					{
						_vels[i] = vel;
					}
				}
			}
		}
	}

	/// <summary>
	/// Reapplies the tiny scale every frame after Update and animation, so hidden bones and their
	/// children stay shrunk even if their scale was rewritten earlier in the frame.
	/// </summary>
	void LateUpdate()
	{
		// hide dismembered or destroyed bone
		if (_hidingBones.Count > 0)
		{
			foreach (var bone in _hidingBones)
			{
				bone.localScale = InvisibleBoneScale;
			}
		}
	}
}
