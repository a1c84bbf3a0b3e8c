using UnityEngine;

/// <summary>
/// Counts the player's kills made in quick succession, each within comboTime of the last; Ratio
/// multiplies arena scores, and the HUD shows the running combo.
/// </summary>
public class ComboCounter : MonoBehaviour
{
	public float comboTime = 3f;
	public float ratioStep = 0.25f;
	public float maxRatio = 3f;

	int _combo;
	CountdownTimer _timer = new CountdownTimer();

	void Awake()
	{
		Singleton.GameEvents.OnEnemyKill += OnEnemyKill;
	}

	void OnDestroy()
	{
		if (Singleton.Exists())
			Singleton.GameEvents.OnEnemyKill -= OnEnemyKill;
	}

	void OnEnemyKill(Character source, Unit unit, Weapon weapon, Consumable consumable)
	{
		if (!(source is Player))
			return;
		_combo = _timer.IsRunning() ? _combo + 1 : 1;
		_timer.Run(comboTime);
	}

	/// <summary>
	/// 1 for a single kill, then ratioStep more for each kill in the combo, up to maxRatio.
	/// </summary>
	public float Ratio()
	{
		if (!_timer.IsRunning())
			return 1f;
		return Mathf.Min(maxRatio, 1f + ratioStep * (_combo - 1));
	}

	void Update()
	{
		HudController hud = Singleton.UI.Hud;
		if (!hud)
			return;
		bool running = _timer.IsRunning() && _combo > 1;
		hud.comboCounter.Value = running ? 1f - _timer.Progress() : 0f;
		hud.comboText.Text = running ? string.Format("x{0:0.##}", Ratio()) : string.Empty;
	}
}
