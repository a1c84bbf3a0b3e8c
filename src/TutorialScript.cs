using Zenmetor.Localization;
using UnityEngine;

public abstract class TutorialScript : MonoBehaviour
{
	/// <summary>
	/// Shared blink tint for highlighted UI elements.
	/// </summary>
	protected static Color UIBlinkColor1 = new Color(1f, 0.5686275f, 0.5686275f, 0.41960785f);
	protected const int HardCurrencyAmount = 25;

	/// <summary>
	/// Adds the next step before destroying this one so the chain is never left empty.
	/// </summary>
	protected void GoToNextScript<T>() where T : TutorialScript
	{
		gameObject.AddComponent<T>();
		Destroy(this);
	}

	/// <summary>
	/// Every step is discarded while the loader is Loading, so steps do not outlive scene changes.
	/// </summary>
	protected virtual void LateUpdate()
	{
		if (Loader.State == Loader.LoaderState.Loading)
			Destroy(this);
	}

	protected abstract void Finish();

	protected static void CheckHardCurrencySpent()
	{
	}
}
