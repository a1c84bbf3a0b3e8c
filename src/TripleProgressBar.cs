/*
 * Draws a horizontal bar for a base value plus a signed change: a grey arrow for the base, a green
 * extension for gains and a red overlap for losses. Setting Value or AdditionalValue rebuilds
 * every sprite's width and position from the bar's left inner edge.
 */
using UnityEngine;

public class TripleProgressBar : MonoBehaviour {
  private const float MinNegativeAddVal = -.08f;

	public UIBorderSprite Back;
	public UIBorderSprite Frame;
	public UIBorderSprite ArrowGrey;
	public UIBorderSprite ArrowGreen;
	public UIBorderSprite ArrowRed;
  public float BorderLeft;
  public float BorderRight;

  private float _addVal;
  public float Width = 31;
  private float _baseVal = 0.5f;

	private void Awake() {
	}

	private void Start() {
		UpdateSizes();
	}

  public float Value {
    get { return _baseVal; }
    set {
      _baseVal = Mathf.Min(value, 1);
      UpdateSizes();
    }
  }

  public float AdditionalValue {
    get { return _addVal; }
    set {
      _addVal = value;
      // Keeps base plus change within 0..1; e.g. Value 0.7 with 0.5 clamps to 0.3.
      _addVal = Mathf.Clamp(_addVal, -Value, 1 - Value);

      // Force value to the minimum because it will be too small
      if(_addVal < 0 && _addVal > MinNegativeAddVal) {
        _addVal = MinNegativeAddVal;
      }            
      UpdateSizes();
    }
  }

	private void UpdateSizes() {
		// Align back to middle
    Back.SetWidth(Width);
		Back.transform.localPosition = Vector3.zero;

    // Update frame width
    Frame.SetWidth(Width);
    Frame.transform.localPosition = new Vector3(0, 0, -1.5f);
    
    float backSize = -0.5f * Width;
    backSize += BorderLeft;

    // Inner width between the borders; e.g. Width 31 with borders 2 and 2 gives 27, so a base of
    // 0.5 gives 13.5.
    float halfSize = Back.Width - (BorderLeft + BorderRight);
    float baseWidth = halfSize * _baseVal;
    float additionalWidth = halfSize * _addVal;
    
		// Resize main arrow
    ArrowGrey.SetWidth(baseWidth + additionalWidth/2);
		ArrowGrey.transform.localPosition = new Vector3(backSize + ArrowGrey.Width*0.5f, 0, -0.5f);

    float borderOffset = ArrowGrey.BorderRight*0.5f;
    
    // Resize positive arrow
    ArrowGreen.gameObject.SetActiveRecursively(_addVal > 0);
    ArrowGreen.SetInternalWidth((halfSize - ArrowGreen.BorderRight - ArrowGreen.BorderLeft - borderOffset)*_addVal);
    ArrowGreen.transform.localPosition = new Vector3(backSize - ArrowGreen.BorderLeft + baseWidth + borderOffset + ArrowGreen.Width*0.5f, 0, -1f);
    
    // Resize negative arrow
    ArrowRed.gameObject.SetActiveRecursively(_addVal < 0);
    ArrowRed.SetInternalWidth(-additionalWidth - ArrowRed.BorderRight);
    ArrowRed.transform.localPosition = new Vector3(backSize + baseWidth - ArrowRed.Width*0.5f, 0, -1f);
	}
}
