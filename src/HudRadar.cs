/*
 * Draws a camera-aligned radar of nearby zombies, specials, survivors, a trackable mission target
 * and the player. It also runs a repeating scan sweep that brightens the dots it passes.
 * RegisterPlayer must run first: it supplies the player and camera transforms and enables the
 * component. UpdateTargets marks every dot outdated, then re-marks those still in range. Update
 * positions, fades and sizes the dots, and releases any that are outdated, destroyed or too far.
 */
using UnityEngine;
using System.Collections.Generic;

public class HudRadar : MonoBehaviour {

	private class RadarPoint  {
		public Transform Source;
		public Transform PointTransform;
		public PackedSprite PointSprite;
		public Color PointColor;
		public bool IsOutdated;
		public float Scale = 1;
	}

	/// <summary>
	/// Both limits compare squared distance after zoom. 9000 admits targets within about 94.9 units
	/// at Zoom 1, and 13500 drops existing dots beyond about 116.2 units.
	/// </summary>
	const float MaxRadarSqrDistance = 9000;
	const float RemoveRadarSqrDistance = 13500;
	/// <summary>
	/// Dot alpha eases toward 1 inside the sweep (damping 30) and toward 0.5 outside it (damping
	/// 2). At alpha 1 a dot is drawn at 1.3 times its base scale.
	/// </summary>
	const float BlinkingAlphaMin = 0.5f;
	const float BlinkingAlphaMax = 1f;
	const float BlinkingFadeOutDamping = 30f;
	const float BlinkingFadeInDamping = 2f;
	const float BlinkingScale = 1.3f;

	public float Zoom = 1f;
	public float RadarRadius = 20f;
	public GameObject RedPointPrefab;

	public float EffectTime = 2f;
	public float EffectDelay = 3f;
	public float EffectAlphaFrom = 0.5f;
	public float EffectAlphaTo = 0;
	public float EffectScaleMax = 2;
	public PackedSprite ScanEffect;
	public HudArrow MissionArrow;

	private Player _player;
	private Transform _playerTransform;
	private Transform _cameraTransform;
	private Dictionary<Transform, RadarPoint> _points = new Dictionary<Transform, RadarPoint>();
	/// <summary>
	/// Removals are collected here while _points is being enumerated and applied after the loop,
	/// because the dictionary cannot change during enumeration.
	/// </summary>
	private List<Transform> _toDelete = new List<Transform>(32);
	// radius at scale 1
	private float _effectRadius;

	/// <summary>
	/// The component stays disabled until RegisterPlayer, so Update never runs without the player
	/// and camera transforms.
	/// </summary>
	void Awake()
	{
		this._effectRadius = this.ScanEffect.GetComponent<PackedSprite>().width * 0.5f;
		this.MissionArrow.Radius = 23.5f;
		this.enabled = false;
	}

	public void RegisterPlayer(Player player)
	{
		_player = player;
		_playerTransform = player.transform;
		_cameraTransform = Scene.MainCamera.transform;
		this.enabled = true;
		MissionArrow.SetCenterTransform(_playerTransform);
	}

	/// <summary>
	/// A missing source reports float.MaxValue, so Update removes its dot. Otherwise the squared
	/// world distance is scaled by Zoom squared: 10 units at Zoom 2 gives 400.
	/// </summary>
	private float GetRadarSqrDistance(Transform source)
	{
		if (source == null)
			return float.MaxValue;
		else
			return (source.position - _playerTransform.position).sqrMagnitude * Zoom * Zoom;
	}

	void MakeAllPointsOutdated()
	{
		foreach (var pair in _points)
			pair.Value.IsOutdated = true;
	}

	/// <summary>
	/// This is a mark-and-sweep pass: only targets re-registered here survive the next Update. A
	/// transform registered twice keeps the color from its first registration.
	/// </summary>
	private void UpdateTargets()
	{
		MakeAllPointsOutdated();

		foreach (var zombie in Scene.Zombies)
            UpdateTarget(zombie, Color.red);
		foreach (var special in Scene.Specials)
            UpdateTarget(special, Color.magenta);
		foreach (var survivor in Scene.Survivors)
            UpdateTarget(survivor, Color.cyan);

		const float TargetScale = 1.2f;
		var task = Scene.Mission.GetCurrentTask();
		// The mission target is tracked only while the player's path length to it is under 30, the
		// value of BlinkingFadeOutDamping.
		if ((task != null) && task.IsTargetTrackable() && _player != null && _player.GetMissionTargetPathLength() < BlinkingFadeOutDamping) {
			UpdateTarget(task.GetTarget().transform, Color.yellow, TargetScale);
		}
		const float PlayerScale = 1.0f;
		UpdateTarget(_playerTransform, Color.green, PlayerScale);
	}

	private void UpdateTarget(Character character, Color color)
	{
		if (character.IsDying())
			return;

		UpdateTarget(character.transform, color, 1);
	}

	private void UpdateTarget(Transform source, Color color, float scale)
	{
		RadarPoint point;
		_points.TryGetValue(source, out point);

		// An out-of-range target returns before IsOutdated is cleared, so any existing dot for it
		// is removed on the next Update.
		if (GetRadarSqrDistance(source) > MaxRadarSqrDistance)
			return;

		// Color and scale are set only when the dot is created; later calls just keep the dot
		// alive.
		if (point == null) {
			point = new RadarPoint();
			point.PointTransform = Singleton.Cache.PerPrefabCache.Instantiate(RedPointPrefab, 6).transform;
			point.PointTransform.parent = transform;
			point.PointColor = color;
			point.PointSprite = point.PointTransform.GetComponent<PackedSprite>();
			point.Scale = scale;
			_points[source] = point;
		}

		point.IsOutdated = false;
	}

	void Update()
	{
		if (Util.DoRarelyReal(this, "updating_radar", 0.5f)) {
			UpdateTargets();
		}

		// have to make everything from game time, because now for some reason local time goes slower after SWAT appears.
		var t = Time.time % (EffectTime + EffectDelay);
		var effectFraction = t > EffectTime ? 0 : t / EffectTime;
		var scale = Mathf.Lerp(0, this.EffectScaleMax, effectFraction);
		var effectAlpha = Mathf.Lerp(this.EffectAlphaFrom, this.EffectAlphaTo, effectFraction);
		this.ScanEffect.transform.localScale = new Vector3(scale, scale, scale);
		this.ScanEffect.Color = new Color(1, 1, 1, effectAlpha);

		var effectSqrRadius = scale * scale * _effectRadius * _effectRadius;
		_toDelete.Clear();
		// The camera's right and forward, flattened and normalized, become the radar's x and y
		// axes, so the radar turns with the camera.
		var west = _cameraTransform.right.XyzToXz().normalized;
		var north = _cameraTransform.forward.XyzToXz().normalized;
		foreach (var item in _points) {
			var source = item.Key;
			var point = item.Value;

			var sqrDist = GetRadarSqrDistance(source);
			if (sqrDist > RemoveRadarSqrDistance || source == null || point.IsOutdated) {
				Singleton.Cache.PerPrefabCache.Destroy(point.PointTransform.gameObject);
				_toDelete.Add(source);
				continue;
			}

			var diff = (source.position - _playerTransform.position).XyzToXz();
			var localPos = new Vector2(Vector3.Dot(west, diff), Vector3.Dot(north, diff)) * Zoom;
			// The clamp pins distant dots to the rim. An offset of 30 straight ahead at Zoom 1
			// gives (0, 30, -1), which is shortened to length 20.
			point.PointTransform.localPosition = Vector3.ClampMagnitude(new Vector3(localPos.x, localPos.y, -1), RadarRadius);

			var visibilityDist = effectSqrRadius - sqrDist;
			point.PointColor.a = Mathf.Lerp(point.PointColor.a, visibilityDist > 0 ? BlinkingAlphaMax : BlinkingAlphaMin, Time.deltaTime * (visibilityDist > 0 ? BlinkingFadeOutDamping : BlinkingFadeInDamping));
			point.PointSprite.Color = point.PointColor;

			// The dot's alpha between 0.5 and 1 sets a size factor between 1 and 1.3, so dots
			// swell as the sweep lights them.
			var alphaScale = Mathf.Lerp(1, BlinkingScale, Util.FractionInInterval(point.PointSprite.Color.a, BlinkingAlphaMin, BlinkingAlphaMax));
			var finalScale = point.Scale * alphaScale;
			point.PointTransform.localScale = new Vector3(finalScale, finalScale, finalScale);
		}

		foreach (var key in _toDelete)
			_points.Remove(key);

		// The arrow is retargeted every frame, not only on target refreshes.
		MissionArrow.SetTargetTransform(_player.GetCurrentMissionTarget());
	}
}
