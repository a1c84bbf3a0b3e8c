/*
 * Runs in edit mode too, placing all children evenly on a circle every frame.
 */
using UnityEngine;

/// <summary>
/// Aligns child objects along a predefined shape
/// </summary>
[ExecuteInEditMode]
public class HelpToAlign : MonoBehaviour 
{
	public enum AlignType { CIRCLE }
	
	void Update ()
	{	
		if (Type == AlignType.CIRCLE)
		{
			// With 4 children, angle is π/2; with shiftAngle 0 and Radius 30 they land at (30,0),
			// (0,30), (-30,0) and (0,-30), all at depth Z.
			float angle = 2*Mathf.PI / transform.childCount;
			
			float shift = shiftAngle * Mathf.Deg2Rad;
			
			for (int i = 0; i < transform.GetChildCount(); i++)
			{
				Transform t = transform.GetChild(i);
				
				t.localPosition = new Vector3(Radius * Mathf.Cos(shift), Radius * Mathf.Sin(shift), Z);
							
				shift += angle;
			}
		}
	}
	
	public float shiftAngle;
	public float Z;
	public AlignType Type;
	public float Radius = 30;
}
