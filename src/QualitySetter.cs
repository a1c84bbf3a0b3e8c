using UnityEngine;

/// <summary>
/// The game's feature and quality switches: the static flags turn whole services or content on; the
/// instance flags are the quality setup that UpdateQualitySetup derives from the quality preset.
/// </summary>
public class QualitySetter : MonoBehaviour
{
	public static bool PlayHavenEnabled = true;
	public static bool FacebookEnabled = true;
	public static bool TapjoyVideoEnabled = true;
	public static bool BootLogoEnabled = true;
	public static bool FinalMissionEnabled = true;

	public bool AdvancedUIAnimations = true;
	public bool AudioLowPassFilterEnabled = true;
	public bool BloodSplashesOnScene = true;
	public bool BloomEffect = true;
	public bool ChromaticAberrations = true;
	public bool ComplexShadows = true;
	public CustomTextureQuality CustomTextureQuality = CustomTextureQuality.High;
	public float DecalLayerCullDistance = 30f;
	public bool DecalsOnScene = true;
	public float EyeCandyLayerCullDistance = 50f;
	public bool GarbageOnScene = true;
	public bool HitEffectsOnScene = true;
	public bool HitSoundsOnScene = true;
	public bool HudBloodSplashes = true;
	public bool LowHealthEffect = true;
	public bool MiscObjectsOnScene = true;
	public bool NewZombies = true;
	public bool PrecacheSoundEffects = true;
	public bool RagdollsOnScene = true;
	public bool ShellEffectsOnScene = true;
	public bool ShowLoadingScreenBackgrounds = true;
	public bool TrimmedLevels = false;
	public bool VolumeLightOnScene = true;
	public int ZombiesLimit = 12;

	/// <summary>
	/// Sets the quality flags from the current preset: the upper half of the presets gets the full
	/// setup, the lower half the light one (trimmed levels, fewer zombies and effects).
	/// </summary>
	public void UpdateQualitySetup()
	{
		bool high = QualitySettings.GetQualityLevel() >= QualitySettings.names.Length / 2;
		AdvancedUIAnimations = high;
		AudioLowPassFilterEnabled = high;
		BloodSplashesOnScene = high;
		BloomEffect = high;
		ChromaticAberrations = high;
		ComplexShadows = high;
		CustomTextureQuality = high ? CustomTextureQuality.High : CustomTextureQuality.Medium;
		DecalLayerCullDistance = high ? 30f : 15f;
		DecalsOnScene = high;
		EyeCandyLayerCullDistance = high ? 50f : 25f;
		GarbageOnScene = high;
		HitEffectsOnScene = high;
		HitSoundsOnScene = high;
		HudBloodSplashes = high;
		LowHealthEffect = high;
		MiscObjectsOnScene = high;
		NewZombies = high;
		PrecacheSoundEffects = high;
		RagdollsOnScene = high;
		ShellEffectsOnScene = high;
		ShowLoadingScreenBackgrounds = high;
		TrimmedLevels = !high;
		VolumeLightOnScene = high;
		ZombiesLimit = high ? 12 : 8;
	}
}
