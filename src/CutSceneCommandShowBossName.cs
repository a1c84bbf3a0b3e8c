/// <summary>
/// Sets the HUD boss name from the localized Name unless it is empty, then starts the HUD boss-name
/// fade, passing whether Name was empty.
/// </summary>
public sealed class CutSceneCommandShowBossName : CutSceneCommand
{
	[Localize]
	public string Name;

	public float FadeTime = 1;
	
	public override bool Next()
	{
		bool none = string.IsNullOrEmpty(Name);

		if (!none)
		{
			Scene.Camera.HUD.SetBossName(Zenmetor.Localization.Strings.GetString(Name));
		}
		
		Scene.Camera.HUD.FadeBossName(none, FadeTime);
		
		return false;
	}
}
