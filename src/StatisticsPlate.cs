/*
 * A list row that shows a localised title and the value of one named PlayerStatistics property
 * read through reflection, adding a percent sign when the property name contains "rate". SetAlpha
 * fades the background and both texts together.
 */
using System.Reflection;
using UnityEngine;

public class StatisticsPlate : MonoBehaviour
{
	public UIExpandSprite Back;
	public SpriteText TitleText;
	public SpriteText ProgressText;
	
	void Awake()
	{
	}

	public void Init(PlayerStatistics statistics, string property, string title)
	{
		TitleText.Text = title;
		PropertyInfo info = statistics.GetType().GetProperty(property);
		// An unknown property name leaves the progress text unchanged but still resets the alpha.
		if (info != null)
		{
			object value = info.GetValue(statistics, null);
			bool rate = property.ToLower().Contains("rate");

			ProgressText.Text = value.ToString() + (rate ? " %" : string.Empty);
		}

		SetAlpha(1.0f);
	}

	public void SetAlpha(float alpha)
	{
		float totalAlpha = alpha;

		var color1 = new Color(1.0f, 1.0f, 1.0f, alpha);		
		var color2 = new Color(1.0f, 1.0f, 1.0f, totalAlpha);
		
		// The title keeps its yellow colour and takes only the alpha.
		var color3 = GUIUtils.ColorYellowTitle;
		color3.a = totalAlpha;
		
		Back.Color = color1;
		TitleText.Color = color3;

		ProgressText.Color = color1;
	}
}
