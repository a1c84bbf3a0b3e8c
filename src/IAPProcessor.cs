using UnityEngine;

/// <summary>
/// Resumes and stops fetching the store's product details for the IAP items.
/// </summary>
public class IAPProcessor : MonoBehaviour
{
	private bool _retrieving = true;

	public void ResumeProductRetrival()
	{
		_retrieving = true;
		Debug.Log("IAPProcessor: product retrieval resumed (no store to ask)");
	}

	public void StopProductRetrival()
	{
		_retrieving = false;
		Debug.Log("IAPProcessor: product retrieval stopped");
	}
}
