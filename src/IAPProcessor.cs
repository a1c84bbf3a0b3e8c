using UnityEngine;

/// <summary>
/// Resumes and stops fetching the store's product details for the IAP items.
/// </summary>
public class IAPProcessor : MonoBehaviour
{
	public void ResumeProductRetrival()
	{
		Debug.Log("IAPProcessor: product retrieval resumed (no store to ask)");
	}

	public void StopProductRetrival()
	{
		Debug.Log("IAPProcessor: product retrieval stopped");
	}
}
