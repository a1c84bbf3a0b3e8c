/*
 * Shows the player's infection level as a progress bar over 0..Max, with a blinker for the
 * critical state and an mm:ss countdown. The whole object is disabled when the game data turns
 * infection off.
 */
using UnityEngine;

public class InfectionLevelIndicator : MonoBehaviour
{
	private const float damping = 1.0f;
	
	public UIProgressBar ProgressBar = null;
	
	public SpriteText TimerText = null;
	
	public UISpriteBlinker Blinker = null;
	
	private void Awake()
	{
		gameObject.SetActiveRecursively(Singleton.GameData.InfectionLevel.Enabled);
		Blinker.SetOriginalColor(new Color(1, 1, 1, 0));
	}
	
	private void Start()
	{
		UpdateValue(false);
	}

	private void Update()
	{
		UpdateValue(true);
	}
	
	private void UpdateValue(bool smooth)
	{
		Blinker.Play(Singleton.PlayerData.IsInfectionLevelCritical());
		float infectionLevel = Singleton.PlayerData.InfectionLevel;
		// The bar targets the level rounded up, so 2.3 fills it to 3/Max. Lerp then approaches
		// that value at a rate that does not depend on time scale.
		float nextInfectionLevel = Mathf.Ceil(Singleton.PlayerData.InfectionLevel);
		float infectionLevelValue = Util.FractionInInterval(infectionLevel, 0, Singleton.GameData.InfectionLevel.Max);
		float nextInfectionLevelValue = Util.FractionInInterval(nextInfectionLevel, 0, Singleton.GameData.InfectionLevel.Max);
		ProgressBar.Value = smooth ? Mathf.Lerp(ProgressBar.Value, nextInfectionLevelValue, Time.deltaTime/Time.timeScale * damping) :
			nextInfectionLevelValue;
		// The countdown is taken for the whole level below the current one and formatted from a
		// DateTime, which shows only the minutes and seconds parts.
		float min = Singleton.PlayerData.MinutesLeftTillInfectionLevel(Mathf.Floor(infectionLevel));
		TimerText.Text = new System.DateTime(System.TimeSpan.FromMinutes(min).Ticks).ToString("mm:ss");
		// The timer's parent is hidden while the level is 0.
		TimerText.transform.parent.gameObject.SetActiveRecursively(infectionLevel > 0);
	}
}
