using UnityEngine;

/// <summary>
/// Draws outlines around objects by setting the outline colour and width of every material under
/// the object; width 0 hides the outline.
/// </summary>
public class Visual : MonoBehaviour
{
	const string OutlineColorProperty = "_OutlineColor";
	const string OutlineWidthProperty = "_Outline";

	public void ShowOutline(GameObject obj, Color color, float width)
	{
		foreach (Renderer r in obj.GetComponentsInChildren<Renderer>())
		{
			r.material.SetColor(OutlineColorProperty, color);
			r.material.SetFloat(OutlineWidthProperty, width);
		}
	}

	public void HideOutline(GameObject obj)
	{
		foreach (Renderer r in obj.GetComponentsInChildren<Renderer>())
			r.material.SetFloat(OutlineWidthProperty, 0f);
	}
}
