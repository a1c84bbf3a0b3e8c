/*
 * Runs a third-person follow camera for the player and draws its crosshair. LookAt supplies the
 * target; until then LateUpdate returns early. Each LateUpdate classifies the player into an
 * ECharacterState, eases distance, height, side offset, FOV and pitch limits toward that state's
 * values, and applies HUD rotation input to yaw and pitch. It then turns the character toward the
 * camera while aiming, places the camera behind a pivot, and pulls that spot out of obstacles with
 * a CharacterController sweep. Public methods such as Shake, Flinch, SetLowPassFilter, AutoRotate
 * and the angle locks only store a timer or settings, which the next LateUpdate reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MiniZombieCamera : MonoBehaviour
{
	/// <summary>
	/// Chosen by UpdateCharacterInfo each frame and used as the key into every StateDependentParam.
	/// </summary>
	public enum ECharacterState
	{
		Stand,
		StandAim,
		Run,
		RunAim,
		ZoomMode
	}

	/// <summary>
	/// Holds one tunable float per ECharacterState, so each setting can differ while standing,
	/// aiming, running or zoomed.
	/// </summary>
	[Serializable]
	public class StateDependentParam
	{
		public float standVal;

		public float standAimVal;

		public float runVal;

		public float runAimVal;

		public float zoomVal;

		/// <summary>
		/// Aiming values copy the plain ones and zoom copies stand, e.g. (0.33, 0.5) gives stand,
		/// standAim and zoom 0.33, and run and runAim 0.5.
		/// </summary>
		public StateDependentParam(float stand, float run)
			: this(stand, stand, run, run, stand)
		{
		}

		/// <summary>
		/// Zoom copies standAim. With the fov defaults below, zoomVal becomes 33.3, although
		/// GetCurrentFov reads the weapon's zoom FOV in ZoomMode instead.
		/// </summary>
		public StateDependentParam(float stand, float standAim, float run, float runAim)
			: this(stand, standAim, run, runAim, standAim)
		{
		}

		public StateDependentParam(float stand, float standAim, float run, float runAim, float zoom)
		{
			standVal = stand;
			standAimVal = standAim;
			runVal = run;
			runAimVal = runAim;
			zoomVal = zoom;
		}

		/// <summary>
		/// The default branch serves ZoomMode and any value outside the four named states.
		/// </summary>
		public float GetValue(ECharacterState state)
		{
			switch (state)
			{
			case ECharacterState.Stand:
				return standVal;
			case ECharacterState.StandAim:
				return standAimVal;
			case ECharacterState.Run:
				return runVal;
			case ECharacterState.RunAim:
				return runAimVal;
			default:
				return zoomVal;
			}
		}
	}

	public enum Effect
	{
		Normal,
		Dying,
		Resurrect,
		Charger,
		Bomber,
		DamageBoost,
		LowHealth,
		Count
	}

	/// <summary>
	/// State of an automatic yaw turn that AutoRotate starts and LateUpdate advances.
	/// lastAngleWithTarget lets the turn stop once the optional target stops getting closer to
	/// straight ahead.
	/// </summary>
	private struct TargetedRotation
	{
		public bool enabled;

		public float targetAngleY;

		public Transform targetTransform;

		public float lastAngleWithTarget;
	}

	public const float collidedMovementDampingDuration = 2f;

	public const float maxMovementDampingDistance = 5f;

	public const float freeRunRotateCoeff = 3f;

	private const float addDistanceForDying = 4f;

	[NonSerialized]
	public Effect CameraEffect;

	public Material sightMaterial;

	public Vector3 targetCenterOffset = Vector3.zero;

	public float baseDistance = 1.1f;

	public float baseHeight = 0.25f;

	/// <summary>
	/// The fields from here to sensivityY use the four-value constructor, or the two-value one for
	/// sensitivity, so their zoom value is filled in by that constructor.
	/// </summary>
	public StateDependentParam heightFromSpeedCoeff = new StateDependentParam(1f, 1f, 1f, 1f);

	public StateDependentParam distanceFromSpeedCoeff = new StateDependentParam(1f, 1f, 1f, 1f);

	public StateDependentParam fov = new StateDependentParam(50f, 33.3f, 50f, 50f);

	public StateDependentParam rightOffset = new StateDependentParam(0.5f, 0.5f, 0.5f, 0.5f);

	public StateDependentParam maxPitchAngle = new StateDependentParam(15f, 15f, 15f, 15f);

	/// <summary>
	/// Standing allows looking further down (-25 degrees) than the other states (-10).
	/// </summary>
	public StateDependentParam minPitchAngle = new StateDependentParam(-25f, -10f, -10f, -10f);

	public StateDependentParam pitchHeightModifier = new StateDependentParam(0.075f, 0.075f, 0.075f, 0.075f);

	public StateDependentParam pitchDistanceModifier = new StateDependentParam(0f, 0f, 0f, 0f);

	public StateDependentParam sensivityX = new StateDependentParam(0.33f, 0.33f);

	public StateDependentParam sensivityY = new StateDependentParam(0.33f, 0.33f);

	/// <summary>
	/// Damping rates are multiplied by Time.deltaTime to form a Lerp fraction, e.g. 15 at 60 fps
	/// closes 25% of the remaining gap each frame.
	/// </summary>
	public float distanceDamping = 15f;

	public float fovDamping = 15f;

	public float pitchAngleClampDamping = 10f;

	public float pitchHeightDamping = 10f;

	public float meleeDistanceCoeff = 3f;

	public float meleeHeightCoeff = 1.5f;

	public float characterRotationDamping = 20f;

	/// <summary>
	/// Camera yaw is kept at character yaw plus this offset; LateUpdate subtracts it again when
	/// turning the character to match the camera.
	/// </summary>
	public float angleYOffset = -10f;

	public float targetedRotationDamping = 10f;

	public float collidedMovementDamping = 2f;

	public float horseRotationDamping = 1f;

	public float magicAngle = 45f;

	public float sightSpreadScaleCoeff = 4f;

	public float sightSize = 15f;

	public float sightThickness = 2f;

	public float sightLength = 7.5f;

	public float sightOnShootScaleCoeff = 5f;

	public float sightOnShootScaleCoeffDamping = 7f;

	public Color sightColorBase = new Color(1f, 1f, 1f, 0.5f);

	public Color sightColorWantToShoot = new Color(1f, 1f, 1f, 0.5f);

	public Color sightColorAimed = new Color(1f, 0f, 0f, 0.5f);

	public Color sightColorInfo = new Color(0.4f, 0.4f, 0.4f, 1f);

	private Transform _target;

	private Player _playerController;

	/// <summary>
	/// The underscored values from here to _pitchDistanceModifier are the eased current values;
	/// LateUpdate moves them toward the targets given by the properties and StateDependentParams.
	/// </summary>
	private float _distance;

	private float _height;

	private float _fov;

	private float _rightOffset;

	private float _maxPitchAngle;

	private float _minPitchAngle;

	private float _pitchHeightModifier;

	private float _pitchDistanceModifier;

	/// <summary>
	/// Pitch in degrees, clamped each frame. _cameraAngleY is yaw and accumulates input without
	/// being wrapped to 0–360.
	/// </summary>
	private float _cameraAngleX;

	private float _cameraAngleY;

	private bool _angleXLockEnabled;

	private float _angleXLockFrom;

	private float _angleXLockTo;

	private bool _angleYLockEnabled;

	private float _angleYLockFrom;

	private float _angleYLockTo;

	/// <summary>
	/// OnEnable runs this for 2.4 s; while it runs, the camera position eases toward its goal
	/// instead of snapping.
	/// </summary>
	private CountdownTimer _onEnableDamping = new CountdownTimer();

	/// <summary>
	/// Set to sightOnShootScaleCoeff by OnWeaponShot and eased back to 1 in LateUpdate; it widens
	/// the crosshair.
	/// </summary>
	private float _sightAdditionalSpreadCoeff = 1f;

	private float _characterRelativeMoveSpeed;

	private ECharacterState _characterState;

	private HudController _hudController;

	private ChromaticAberrationWithVignetting _chromaticAberrationEffect;

	private LowHealth _lowHealthEffect;

	private MobileBloom _bloomEffect;

	private PostEffectManager _postEffectMan;

	private TargetedRotation _targetedRotation;

	private CharacterController _collisionTester;

	/// <summary>
	/// AdjustLineOfSight runs this for 2 s when the view is blocked; while it runs, position
	/// changes are damped.
	/// </summary>
	private CountdownTimer _moveDampingEnabledCountdownTimer = new CountdownTimer();

	private CountdownTimer _shakingTimer;

	private float _shakingAmplitude;

	private float _shakingFrequency;

	private float _shakingDecrease;

	private float _shakingAngle;

	private Vector2 _shakingPhase = Vector2.zero;

	private CountdownTimer _flinchTimer;

	private Vector3 _flinchAngles;

	private AudioLowPassFilter _lowPassFilter;

	private CountdownTimer _lowPassTimer;

	/// <summary>
	/// Cutoff the low-pass sweep heads toward, clamped to 10–22000 Hz by SetLowPassFilter.
	/// </summary>
	private float _lowPassFrequency = 22000f;

	public HudController HUD => _hudController;

	/// <summary>
	/// Zoom returns 0 so the camera sits at the pivot, and melee uses a fixed multiple. Otherwise
	/// the distance grows with speed, plus 4 while dying or appearing: e.g. 1.1 * (1 + 1 * 1) =
	/// 2.2, or 6.2 when dying.
	/// </summary>
	public float distance
	{
		get
		{
			if (_characterState == ECharacterState.ZoomMode)
			{
				return 0f;
			}
			if (_playerController && _playerController.Inventory.Weapon.IsMelee())
			{
				return baseDistance * meleeDistanceCoeff;
			}
			return baseDistance * (1f + _characterRelativeMoveSpeed * distanceFromSpeedCoeff.GetValue(_characterState)) + (float)(((_playerController && _playerController.IsDyingOrAppearing()) ? 1 : 0) * 4);
		}
	}

	/// <summary>
	/// Same scheme as distance without the dying term, e.g. 0.25 * (1 + 1 * 1) = 0.5 at full
	/// relative speed.
	/// </summary>
	public float height
	{
		get
		{
			if (_characterState == ECharacterState.ZoomMode)
			{
				return 0.5f;
			}
			if (_playerController && _playerController.Inventory.Weapon.IsMelee())
			{
				return baseHeight * meleeHeightCoeff;
			}
			return baseHeight * (1f + _characterRelativeMoveSpeed * heightFromSpeedCoeff.GetValue(_characterState));
		}
	}

	/// <summary>
	/// In ZoomMode the FOV comes from the current weapon, so _playerController and its weapon must
	/// be set.
	/// </summary>
	public float GetCurrentFov()
	{
		if (_characterState == ECharacterState.ZoomMode)
		{
			return _playerController.Inventory.Weapon.ZoomModeFov;
		}
		return fov.GetValue(_characterState);
	}

	/// <summary>
	/// Resets the countdown that OnEnable starts and that LateUpdate checks when choosing between
	/// easing and snapping the position.
	/// </summary>
	public void ResetOnEnableDamping()
	{
		_onEnableDamping.Reset();
	}

	public void AddRotationDelta(Vector2 delta)
	{
	}

	/// <summary>
	/// Seeds the eased values from the starting state so the first frames do not lerp up from zero.
	/// With no player yet, distance is just baseDistance (1.1 by default) and _fov is 50.
	/// </summary>
	private void Awake()
	{
		_targetedRotation.enabled = false;
		_chromaticAberrationEffect = GetComponent<ChromaticAberrationWithVignetting>();
		_lowHealthEffect = GetComponent<LowHealth>();
		_bloomEffect = GetComponent<MobileBloom>();
		_postEffectMan = GetComponent<PostEffectManager>();
		_distance = distance;
		_height = height;
		_rightOffset = rightOffset.GetValue(_characterState);
		_fov = fov.GetValue(_characterState);
		_maxPitchAngle = maxPitchAngle.GetValue(_characterState);
		_minPitchAngle = minPitchAngle.GetValue(_characterState);
		_pitchHeightModifier = pitchHeightModifier.GetValue(_characterState);
		_pitchDistanceModifier = pitchDistanceModifier.GetValue(_characterState);
		// Called first because Singleton.Quality is read a few lines below.
		Singleton.MakeSureItExists();
		// One cull distance per Unity layer (32). Every layer culls at the far clip plane except
		// the decal and eye-candy layers, which use quality settings.
		float[] cullDistances = new float[32];
		for (int i = 0; i < 32; i++)
		{
			cullDistances[i] = GetComponent<Camera>().farClipPlane;
		}
		cullDistances[Const.LayerDecal] = Singleton.Quality.DecalLayerCullDistance;
		cullDistances[Const.LayerEyeCandy] = Singleton.Quality.EyeCandyLayerCullDistance;
		GetComponent<Camera>().layerCullDistances = cullDistances;
		// Unity warns when more than one AudioListener is active, so the listeners on the UI
		// cameras are switched off.
		foreach (EZCameraSettings uiCamera in UIManager.instance.uiCameras)
		{
			AudioListener uiListener = uiCamera.camera.GetComponent<AudioListener>();
			if (uiListener)
			{
				uiListener.enabled = false;
			}
		}
	}

	/// <summary>
	/// Passing null only clears the target, which stops LateUpdate. A non-null target must carry a
	/// Player component, because its transform is used at once to snap the camera 2 units behind
	/// and 2 units above it.
	/// </summary>
	public void LookAt(Transform newTarget)
	{
		_target = newTarget;
		if (_target)
		{
			_cameraAngleY = _target.rotation.eulerAngles.y + angleYOffset;
			base.transform.rotation = Quaternion.Euler(_cameraAngleX, _cameraAngleY, 0f);
			_collisionTester = GetComponent<CharacterController>();
			_playerController = _target.GetComponent<Player>();
			base.transform.position = _playerController.transform.position + -_playerController.transform.forward * 2f + Vector3.up * 2f;
		}
	}

	/// <summary>
	/// Order of checks: dying or appearing forces Stand, then zoom, then speed below 0.001 chooses
	/// a standing state. WantToShoot picks the aim variant, e.g. speed 0.4 while shooting gives
	/// RunAim.
	/// </summary>
	private void UpdateCharacterInfo()
	{
		ECharacterState previousState = _characterState;
		_characterRelativeMoveSpeed = _playerController.GetRelativeSpeed();
		bool wantToShoot = _playerController.WantToShoot;
		bool isZoomMode = _playerController.IsZoomMode();
		if (_playerController.IsDyingOrAppearing())
		{
			_characterState = ECharacterState.Stand;
		}
		else if (isZoomMode)
		{
			_characterState = ECharacterState.ZoomMode;
		}
		else if (_characterRelativeMoveSpeed < 0.001f)
		{
			_characterState = ((!wantToShoot) ? ECharacterState.Stand : ECharacterState.StandAim);
		}
		else
		{
			_characterState = ((!wantToShoot) ? ECharacterState.Run : ECharacterState.RunAim);
		}
		if (_characterState != previousState)
		{
			OnCharacterStateChanged(previousState, _characterState);
		}
	}

	/// <summary>
	/// Entering or leaving zoom sets the FOV at once instead of letting it ease across the wide gap
	/// between normal and zoom FOV.
	/// </summary>
	private void OnCharacterStateChanged(ECharacterState before, ECharacterState now)
	{
		if (before == ECharacterState.ZoomMode || now == ECharacterState.ZoomMode)
		{
			ChangeFovInstant();
		}
	}

	public void ChangeFovInstant()
	{
		_fov = GetCurrentFov();
	}

	/// <summary>
	/// LateUpdate dereferences _hudController, so the HUD must exist by the time Start runs.
	/// </summary>
	private void Start()
	{
		_hudController = Singleton.UI.Hud;
	}

	private void LateUpdate()
	{
		if (_target == null || TimeControl.IsPaused())
		{
			return;
		}
		UpdateCharacterInfo();
		// The input delta is read and reset every frame, even while an automatic turn discards it,
		// so ignored input does not build up.
		Vector2 cameraRotationDeltaAndReset = _hudController.GetCameraRotationDeltaAndReset();
		if (_targetedRotation.enabled)
		{
			cameraRotationDeltaAndReset = Vector2.zero;
		}
		float cameraSensitivity = Singleton.Settings.GetCameraSensitivity();
		// Scales rotation speed by how far the view is zoomed, e.g. _fov 33.3 vs 50 gives
		// tan(16.65°) / tan(25°) ≈ 0.299 / 0.466 ≈ 0.64 of the normal turn.
		float fovScale = Mathf.Tan(_fov * ((float)Math.PI / 180f) / 2f) / Mathf.Tan(fov.GetValue(ECharacterState.Stand) * ((float)Math.PI / 180f) / 2f);
		float yawDelta = cameraRotationDeltaAndReset.x * sensivityX.GetValue(_characterState) * fovScale * cameraSensitivity;
		float pitchDelta = cameraRotationDeltaAndReset.y * sensivityY.GetValue(_characterState) * fovScale * cameraSensitivity;
		bool isZoom = _characterState == ECharacterState.ZoomMode;
		// In zoom, distance, height and side offset snap to their targets with no lerp; the other
		// values always ease.
		_distance = (isZoom ? distance : Mathf.Lerp(_distance, distance, Time.deltaTime * distanceDamping));
		_height = (isZoom ? height : Mathf.Lerp(_height, height, Time.deltaTime * distanceDamping));
		_rightOffset = (isZoom ? rightOffset.GetValue(_characterState) : Mathf.Lerp(_rightOffset, rightOffset.GetValue(_characterState), Time.deltaTime * distanceDamping));
		_fov = Mathf.Lerp(_fov, GetCurrentFov(), Time.deltaTime * fovDamping);
		_minPitchAngle = Mathf.Lerp(_minPitchAngle, minPitchAngle.GetValue(_characterState), Time.deltaTime * pitchAngleClampDamping);
		_maxPitchAngle = Mathf.Lerp(_maxPitchAngle, maxPitchAngle.GetValue(_characterState), Time.deltaTime * pitchAngleClampDamping);
		_pitchHeightModifier = Mathf.Lerp(_pitchHeightModifier, pitchHeightModifier.GetValue(_characterState), Time.deltaTime * pitchHeightDamping);
		_pitchDistanceModifier = Mathf.Lerp(_pitchDistanceModifier, pitchDistanceModifier.GetValue(_characterState), Time.deltaTime * pitchHeightDamping);
		_sightAdditionalSpreadCoeff = Mathf.Lerp(_sightAdditionalSpreadCoeff, 1f, Time.deltaTime * sightOnShootScaleCoeffDamping);
		// Input is subtracted, so positive vertical input lowers the X euler angle, which in Unity
		// tilts the view up.
		_cameraAngleX -= pitchDelta;
		_cameraAngleX = Mathf.Clamp(_cameraAngleX, _minPitchAngle, _maxPitchAngle);
		_cameraAngleY += yawDelta;
		float characterAngleY = _target.transform.eulerAngles.y;
		if (_targetedRotation.enabled)
		{
			// During an automatic turn the character faces the eased camera yaw. The turn ends
			// within 0.1 degrees of the goal.
			_cameraAngleY = Mathf.Lerp(_cameraAngleY, _targetedRotation.targetAngleY, Time.deltaTime * targetedRotationDamping);
			characterAngleY = _cameraAngleY - angleYOffset;
			if (Mathf.Abs(_cameraAngleY - _targetedRotation.targetAngleY) < 0.1f)
			{
				_targetedRotation.enabled = false;
			}
			else if (Mathf.Abs(_cameraAngleY - _targetedRotation.targetAngleY) < 10f && cameraRotationDeltaAndReset.sqrMagnitude > 10.01f)
			{
				_targetedRotation.enabled = false;
			}
			// With a target, the turn also stops once the angle between camera yaw and the
			// target's direction starts to grow or drops below 2 degrees. It starts at 180, the
			// largest value DeltaAngle can give, so the first frame cannot count as growth.
			if (_targetedRotation.targetTransform != null)
			{
				Vector3 toTarget = _targetedRotation.targetTransform.position - base.transform.position;
				Vector2 toTargetFlat = new Vector2(toTarget.x, toTarget.z);
				// Vector2.Angle is unsigned (0–180); the sign from the +X component gives a
				// compass-style yaw where +Z is 0 and +X is positive, matching Unity's Y rotation.
				float angleToTarget = Vector2.Angle(toTargetFlat, Vector2.up) * Mathf.Sign(Vector3.Dot(toTargetFlat.normalized, Vector2.right));
				float angleDiff = Mathf.DeltaAngle(_cameraAngleY, angleToTarget);
				float angleWithTarget = Mathf.Abs(angleDiff);
				if (angleWithTarget - _targetedRotation.lastAngleWithTarget > 0f || angleWithTarget < 2f)
				{
					_targetedRotation.enabled = false;
				}
				_targetedRotation.lastAngleWithTarget = angleWithTarget;
			}
		}
		// While aiming or zoomed, the character is eased to face where the camera points;
		// otherwise it keeps its own yaw or the auto-turn yaw.
		if (_characterState == ECharacterState.RunAim || _characterState == ECharacterState.StandAim || _characterState == ECharacterState.ZoomMode)
		{
			characterAngleY = Mathf.LerpAngle(characterAngleY, _cameraAngleY - angleYOffset, Time.deltaTime * characterRotationDamping);
		}
		// Only yaw is written, so the character's X and Z rotation stay as they were.
		Vector3 characterEuler = _target.transform.rotation.eulerAngles;
		characterEuler.y = characterAngleY;
		_target.eulerAngles = characterEuler;
		// The locks clamp the camera after the character's yaw has already been set from this
		// frame's unclamped yaw. The Y lock compares the raw accumulated yaw.
		if (_angleXLockEnabled)
		{
			_cameraAngleX = Mathf.Clamp(_cameraAngleX, _angleXLockFrom, _angleXLockTo);
		}
		if (_angleYLockEnabled)
		{
			_cameraAngleY = Mathf.Clamp(_cameraAngleY, _angleYLockFrom, _angleYLockTo);
		}
		Vector3 cameraEuler = base.transform.rotation.eulerAngles;
		cameraEuler.y = _cameraAngleY;
		cameraEuler.x = _cameraAngleX;
		// Flinch weight ramps 0 to 1 over the first 10% of the timer's progress, then back to 0,
		// e.g. 0.05 gives 0.5 and 0.55 gives Lerp(1, 0, 0.5) = 0.5.
		if (_flinchTimer != null)
		{
			float flinchProgress = _flinchTimer.Progress();
			float flinchWeight = ((!(flinchProgress < 0.1f)) ? Mathf.Lerp(1f, 0f, (flinchProgress - 0.1f) / 0.9f) : (flinchProgress / 0.1f));
			cameraEuler += _flinchAngles * flinchWeight;
			if (!_flinchTimer.IsRunning())
			{
				_flinchTimer = null;
			}
		}
		// NormAngle turns a 0–360 pitch into a signed one. Looking 45 degrees down gives 0.5, so
		// height scales by 1 + 0.075 * 0.5 = 1.0375.
		float pitchFactor = NormAngle(cameraEuler.x) / 90f;
		float heightScale = 1f + _pitchHeightModifier * pitchFactor;
		float distanceScale = 1f + _pitchDistanceModifier * Mathf.Abs(pitchFactor);
		base.transform.eulerAngles = cameraEuler;
		// Pivot is the target position, plus targetCenterOffset in the target's local space, plus
		// the side offset along the camera's right.
		Vector3 pivot = _target.position + _target.TransformDirection(targetCenterOffset) + base.transform.right * _rightOffset;
		// The back direction is flattened to the XZ plane, so pitch changes height and distance
		// only through the scale factors above.
		Vector3 backDirection = Util.ZeroY(-base.transform.forward).normalized;
		Vector3 desiredPosition = pivot;
		desiredPosition += Vector3.up * _height * heightScale;
		desiredPosition += backDirection * _distance * distanceScale;
		// The obstacle check runs before shake is added, so the shake offset is not tested against
		// colliders.
		desiredPosition = AdjustLineOfSight(desiredPosition);
		if (_shakingTimer != null)
		{
			// Shake fades as (1 - progress)^decrease, e.g. amplitude 0.3 with decrease 3 is 0.0375
			// halfway through. _shakingAngle splits the shake between the camera's right and up
			// axes.
			float shakeAmplitude = _shakingAmplitude * Mathf.Pow(1f - _shakingTimer.Progress(), _shakingDecrease);
			desiredPosition += base.transform.right * Mathf.Cos(_shakingAngle) * shakeAmplitude * Mathf.Sin(_shakingPhase.x + _shakingFrequency * (_shakingTimer.TotalTime() - _shakingTimer.LeftTime()));
			desiredPosition += base.transform.up * Mathf.Sin(_shakingAngle) * shakeAmplitude * Mathf.Sin(_shakingPhase.y + _shakingFrequency * (_shakingTimer.TotalTime() - _shakingTimer.LeftTime()));
			if (!_shakingTimer.IsRunning())
			{
				_shakingTimer = null;
			}
		}
		// Over the first half of the timer the cutoff drops from 22000 Hz to the target along a
		// cubic weight; over the second half it returns along a squared one. E.g. target 1000 a
		// quarter of the way in gives 1000 * 0.875 + 22000 * 0.125 = 3625 Hz.
		if (_lowPassTimer != null)
		{
			float halfTime = _lowPassTimer.TotalTime() / 2f;
			float cutoffFrequency = 22000f;
			if (_lowPassTimer.LeftTime() > halfTime)
			{
				float openWeight = (_lowPassTimer.LeftTime() - halfTime) / halfTime;
				openWeight = Mathf.Clamp01(openWeight);
				openWeight = Mathf.Pow(openWeight, 3f);
				cutoffFrequency = _lowPassFrequency * (1f - openWeight) + 22000f * openWeight;
			}
			else
			{
				float targetWeight = _lowPassTimer.LeftTime() / halfTime;
				targetWeight = Mathf.Clamp01(targetWeight);
				targetWeight = Mathf.Pow(targetWeight, 2f);
				cutoffFrequency = _lowPassFrequency * targetWeight + 22000f * (1f - targetWeight);
			}
			_lowPassFilter.cutoffFrequency = cutoffFrequency;
			// When the sweep ends, the filter is disabled and the references are dropped, so the
			// block is skipped until SetLowPassFilter runs again.
			if (!_lowPassTimer.IsRunning())
			{
				_lowPassFilter.enabled = false;
				_lowPassFilter = null;
				_lowPassTimer = null;
			}
		}
		// Goals more than 5 units away (squared 25) reset the damping timer.
		if ((base.transform.position - desiredPosition).sqrMagnitude > 25f)
		{
			_moveDampingEnabledCountdownTimer.Reset();
		}
		// During collision damping the rate grows from 1x to 6x as the timer progresses, e.g. 2 *
		// (1 + 0.5 * 5) = 7 at half progress. The post-enable ease uses a fixed rate of 2;
		// otherwise the camera snaps.
		if (_moveDampingEnabledCountdownTimer.IsRunning())
		{
			float rateScale = 1f + _moveDampingEnabledCountdownTimer.Progress() * 5f;
			base.transform.position = Vector3.Lerp(base.transform.position, desiredPosition, Time.deltaTime * collidedMovementDamping * rateScale);
		}
		else if (_onEnableDamping.IsRunning())
		{
			base.transform.position = Vector3.Lerp(base.transform.position, desiredPosition, Time.deltaTime * 2f);
		}
		else
		{
			base.transform.position = desiredPosition;
		}
		GetComponent<Camera>().fieldOfView = _fov;
		// Below 200 health the low-health post effect is switched on, and it is re-sent every
		// frame in either case.
		if (_playerController.Health < 200f)
		{
			_postEffectMan.OnLowHealth(true);
		}
		else
		{
			_postEffectMan.OnLowHealth(false);
		}
		CheckPlayerHide();
	}

	/// <summary>
	/// May run before LookAt, so the yaw realignment is guarded by the target check.
	/// </summary>
	private void OnEnable()
	{
		_onEnableDamping.Run(2.4f);
		if (_target != null)
		{
			_cameraAngleY = _target.rotation.eulerAngles.y + angleYOffset;
		}
	}

	/// <summary>
	/// Handles only angles above 180, which is enough for Unity's 0–360 euler output and gives a
	/// result in (-180, 180].
	/// </summary>
	private static float NormAngle(float angle)
	{
		if (angle > 180f)
		{
			return angle - 360f;
		}
		return angle;
	}

	private void CheckPlayerHide()
	{
	}

	/// <summary>
	/// Measures each unit within 15 units of the player against the camera's flat forward, signed
	/// positive to the camera's right. The turn is always 180 degrees; the chosen unit's side only
	/// sets its direction and lets the turn stop early when that unit comes into view.
	/// </summary>
	public void AutoRotate180()
	{
		Vector3 forward = base.transform.forward;
		Vector3 playerPosition = _playerController.transform.position;
		float bestAngle = 180f;
		Transform target = null;
		List<Unit> nearbyUnits = Scene.Nearby<Unit>(playerPosition, 15f);
		foreach (Unit unit in nearbyUnits)
		{
			Vector3 toUnit = unit.transform.position - playerPosition;
			float unitAngle = Vector2.Angle(new Vector2(forward.x, forward.z), new Vector2(toUnit.x, toUnit.z)) * Mathf.Sign(Vector3.Dot(toUnit, base.transform.right));
			// Only units behind the camera (more than 90 degrees off forward) are candidates, and
			// the one closest to directly ahead wins. With none found, bestAngle stays 180 and the turn
			// is +180 with no target.
			if (Mathf.Abs(unitAngle) < Mathf.Abs(bestAngle) && Mathf.Abs(unitAngle) > 90f)
			{
				bestAngle = unitAngle;
				target = unit.transform;
			}
		}
		AutoRotate(180f * Mathf.Sign(bestAngle), target);
	}

	/// <summary>
	/// Ignored while a turn is running. The goal is relative to the current accumulated yaw, e.g.
	/// yaw 370 plus 180 gives 550.
	/// </summary>
	public void AutoRotate(float angle, Transform target = null)
	{
		if (!_targetedRotation.enabled)
		{
			_targetedRotation.targetTransform = target;
			_targetedRotation.targetAngleY = _cameraAngleY + angle;
			_targetedRotation.lastAngleWithTarget = 180f;
			_targetedRotation.enabled = true;
		}
	}

	/// <summary>
	/// The probe is the camera's own CharacterController. The first sweep runs from 1 unit above
	/// the target toward the goal and stops at colliders. The second runs from the camera's current
	/// spot to that stop, so the camera does not pass through walls on the way. The probe, and with
	/// it the camera, is then put back. Any change to the goal starts 2 s of damped movement.
	/// </summary>
	private Vector3 AdjustLineOfSight(Vector3 newPosition)
	{
		if (_collisionTester != null)
		{
			Vector3 savedTesterPosition = _collisionTester.transform.position;
			Vector3 sweepStart = _target.gameObject.transform.position + Vector3.up;
			_collisionTester.transform.position = sweepStart;
			_collisionTester.Move(newPosition - sweepStart);
			Vector3 firstStop = _collisionTester.transform.position;
			_collisionTester.transform.position = base.transform.position;
			_collisionTester.Move(firstStop - _collisionTester.transform.position);
			Vector3 adjustedPosition = _collisionTester.transform.position;
			_collisionTester.transform.position = savedTesterPosition;
			if (adjustedPosition != newPosition)
			{
				_moveDampingEnabledCountdownTimer.Run(2f);
			}
			return adjustedPosition;
		}
		return newPosition;
	}

	/// <summary>
	/// Passes a duration of 0 to PostEffectManager.
	/// </summary>
	public void SetEffect(PostEffectManager.PostEffect _effect)
	{
		SetEffect(_effect, 0f);
	}

	public void SetEffect(PostEffectManager.PostEffect _effect, float duration)
	{
		_postEffectMan.SetPostEffect(_effect, duration);
	}

	/// <summary>
	/// Draws the crosshair in pixel space after the camera renders; nothing is drawn without a
	/// player or weapon, or while the scope is showing. With MiniZombieControls the aimed color
	/// follows WantToShoot.
	/// </summary>
	private void OnPostRender()
	{
		if (!_playerController)
		{
			return;
		}
		// Integer division, so an odd width such as 1081 gives 540.
		float centerX = Screen.width / 2;
		float centerY = Screen.height / 2;
		bool isAimed = _playerController.IsVictimLocked;
		bool wantToShoot = _playerController.WantToShoot;
		if (Singleton.Settings.MiniZombieControls)
		{
			isAimed = wantToShoot;
		}
		Weapon weapon = _playerController.Inventory.Weapon;
		if (!weapon)
		{
			return;
		}
		if (_hudController && _hudController.IsScopeShowing())
		{
			return;
		}
		float spreadAngle = weapon.GetSpreadAngle();
		// E.g. 1920 px over a 50 degree FOV is 38.4 px per degree, so a 2 degree spread leaves a
		// 76.8 px gap before the shot multiplier. Arm length is a square root: a spread below 7.5
		// gives sqrt(7.5 * 38.4) ≈ 17 px.
		float pixelsPerDegree = (float)base.camera.pixelWidth / base.camera.fieldOfView;
		sightSize = spreadAngle * pixelsPerDegree * _sightAdditionalSpreadCoeff;
		float armLength = Mathf.Sqrt(((spreadAngle < sightLength) ? sightLength : spreadAngle) * pixelsPerDegree * _sightAdditionalSpreadCoeff);
		GL.PushMatrix();
		GL.LoadPixelMatrix();
		sightMaterial.SetPass(0);
		GL.Begin(GL.QUADS);
		// Color priority: empty ammo pulses between base and aimed colors, then cursor info,
		// aimed, want-to-shoot and base.
		if (weapon.IsAmmoEmpty())
		{
			GL.Color(Color.Lerp(sightColorBase, sightColorAimed, (Mathf.Sin(TimeControl.GameTime * 12f) + 1f) * 0.5f));
		}
		else if (_hudController && _hudController.IsShowingCursorInfo())
		{
			GL.Color(sightColorInfo);
		}
		else if (isAimed)
		{
			GL.Color(sightColorAimed);
		}
		else if (wantToShoot)
		{
			GL.Color(sightColorWantToShoot);
		}
		else
		{
			GL.Color(sightColorBase);
		}
		// Four thin quads form the arms; each starts at half the gap from the center and extends
		// armLength outward.
		float halfThickness = sightThickness * 0.5f;
		float halfGap = sightSize * 0.5f;
		GL.Vertex3(centerX - halfGap - armLength, centerY - halfThickness, 0f);
		GL.Vertex3(centerX - halfGap - armLength, centerY + halfThickness, 0f);
		GL.Vertex3(centerX - halfGap, centerY + halfThickness, 0f);
		GL.Vertex3(centerX - halfGap, centerY - halfThickness, 0f);
		GL.Vertex3(centerX + halfGap, centerY - halfThickness, 0f);
		GL.Vertex3(centerX + halfGap, centerY + halfThickness, 0f);
		GL.Vertex3(centerX + halfGap + armLength, centerY + halfThickness, 0f);
		GL.Vertex3(centerX + halfGap + armLength, centerY - halfThickness, 0f);
		GL.Vertex3(centerX - halfThickness, centerY - halfGap - armLength, 0f);
		GL.Vertex3(centerX - halfThickness, centerY - halfGap, 0f);
		GL.Vertex3(centerX + halfThickness, centerY - halfGap, 0f);
		GL.Vertex3(centerX + halfThickness, centerY - halfGap - armLength, 0f);
		GL.Vertex3(centerX - halfThickness, centerY + halfGap, 0f);
		GL.Vertex3(centerX - halfThickness, centerY + halfGap + armLength, 0f);
		GL.Vertex3(centerX + halfThickness, centerY + halfGap + armLength, 0f);
		GL.Vertex3(centerX + halfThickness, centerY + halfGap, 0f);
		GL.End();
		GL.PopMatrix();
	}

	/// <summary>
	/// Widens the crosshair fivefold by default; LateUpdate eases it back at
	/// sightOnShootScaleCoeffDamping.
	/// </summary>
	public void OnWeaponShot()
	{
		_sightAdditionalSpreadCoeff = sightOnShootScaleCoeff;
	}

	/// <summary>
	/// Distance is mapped to 0–1 over 25 units: near blasts shake harder and slower. E.g. at 12.5
	/// units the amplitude is 0.165 and the frequency 80.
	/// </summary>
	public void OnExplosion(Vector3 epicenter)
	{
		float distanceToEpicenter = (epicenter - base.transform.position).magnitude;
		float t = Mathf.Clamp01(distanceToEpicenter / 25f);
		float amplitude = 0.3f * (1f - t) + 0.03f * t;
		float frequency = 40f * (1f - t) + 120f * t;
		Shake(0.5f, amplitude, frequency, 3f);
	}

	public void OnCharger(bool blur)
	{
		Shake(1f, 0.08f, 50f, 3f);
		if (blur)
		{
			SetEffect(PostEffectManager.PostEffect.Charger);
		}
	}

	public void OnBomber()
	{
		Shake(2f, 0.3f, 5f, 2f);
		SetEffect(PostEffectManager.PostEffect.Bomber);
	}

	public void OnDamageBoost(float duration)
	{
		// Zero amplitude means this shake moves nothing.
		Shake(duration, 0f, 1f, 1f);
		SetEffect(PostEffectManager.PostEffect.DamageBoost, duration);
	}

	/// <summary>
	/// A new shake replaces any running one. Its direction is a random angle in the camera's
	/// right/up plane.
	/// </summary>
	public void Shake(float time, float amplitude, float frequency, float decrease)
	{
		_shakingTimer = new CountdownTimer(time);
		_shakingAmplitude = amplitude;
		_shakingFrequency = frequency;
		_shakingDecrease = decrease;
		_shakingAngle = Util.Range(0f, (float)Math.PI * 2f);
	}

	/// <summary>
	/// Replaces any running flinch; LateUpdate adds angles times its ramp weight to the camera
	/// rotation.
	/// </summary>
	public void Flinch(float time, Vector3 angles)
	{
		_flinchTimer = new CountdownTimer(time);
		_flinchAngles = angles;
	}

	/// <summary>
	/// Needs the quality setting on and an AudioLowPassFilter on this GameObject. The filter starts
	/// at 22000 Hz so the sweep begins unfiltered.
	/// </summary>
	public void SetLowPassFilter(float frequency, float effectTime)
	{
		if (Singleton.Quality.AudioLowPassFilterEnabled)
		{
			_lowPassFilter = GetComponent<AudioLowPassFilter>();
			if (_lowPassFilter)
			{
				_lowPassTimer = new CountdownTimer(effectTime);
				_lowPassFrequency = Mathf.Clamp(frequency, 10f, 22000f);
				_lowPassFilter.cutoffFrequency = 22000f;
				_lowPassFilter.enabled = true;
			}
			else
			{
				Debug.LogError("Kein Tiefpassfilter Kamera gefunden!");
			}
		}
	}

	/// <summary>
	/// Passing true here clamps yaw to exactly 0; passing false just turns the lock off.
	/// </summary>
	public void SetAngleYLock(bool enabled)
	{
		SetAngleYLock(enabled, 0f, 0f);
	}

	public void SetAngleXLock(bool enabled, float angleXFrom, float angleXTo)
	{
		_angleXLockEnabled = enabled;
		_angleXLockFrom = angleXFrom;
		_angleXLockTo = angleXTo;
	}

	public void SetAngleYLock(bool enabled, float angleYFrom, float angleYTo)
	{
		_angleYLockEnabled = enabled;
		_angleYLockFrom = angleYFrom;
		_angleYLockTo = angleYTo;
	}
}
