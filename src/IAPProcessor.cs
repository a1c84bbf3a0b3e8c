// Missing game class: fetches store product details for the IAP items; with no store here it only keeps
// whether retrieval is on.
using UnityEngine;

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
