/*
 * Desaturates the camera image and makes it pulse, drawing through PostEffectManager's
 * OnShaderPostRender event. Enabling the component sets the low-health flag, and a 0 to 1 value
 * then rises at LowHealthDesaturationSpeed per second. Clearing IsLowHealth makes the value fall
 * back and clears isVisible once it reaches zero. Each frame the value blends Saturation toward
 * LowHealthSaturation, and a cosine sets the opacity. Awake disables the component when the
 * quality setting turns the effect off.
 */
using UnityEngine;

[RequireComponent (typeof(Camera))]
public class LowHealth : MonoBehaviour 
{
	public Shader LowHealthShader;
	public Vector4 Saturation;
	public Vector4 LowHealthSaturation;
	public float LowHealthDesaturationSpeed;
	
	private Material _lowHealth;
	
	private bool _isLowHealth = false;
	public bool IsLowHealth {get {return _isLowHealth;} set {_isLowHealth = value;}}
	
	private bool _visible = false;
	public bool isVisible {get {return _visible;}}
	
	private float _lowHealthDesaturationValue = 0.0f;
	
	private float _opacity = 1.0f;
	
	private void Awake()
	{
		if(!Singleton.Quality.LowHealthEffect)
		{
			enabled = false;
			return;
		}
		
		_lowHealth = new Material(LowHealthShader);
		_lowHealth.hideFlags = HideFlags.HideAndDontSave;
	}
	
	private void OnEnable()
	{
		PostEffectManager manager = GetComponent<PostEffectManager>();
		manager.OnShaderPostRender += ShaderRender;
		
		_visible = true;
		_isLowHealth = true;
	}
	
	private void OnDisable()
	{
		PostEffectManager manager = GetComponent<PostEffectManager>();
		manager.OnShaderPostRender -= ShaderRender;
		
		_visible = false;
		_isLowHealth = false;
	}
	
	private void Update()
	{
		UpdateLowHealth();
		UpdateOpacity();
	}
	
	public void UpdateLowHealth()
	{
		if(_isLowHealth)
		{
			// For example, a speed of 0.5 reaches 1 after two seconds.
			_lowHealthDesaturationValue += LowHealthDesaturationSpeed * Time.deltaTime;
			if(_lowHealthDesaturationValue > 1.0f)
				_lowHealthDesaturationValue = 1.0f;
		}
		else
		{
			_lowHealthDesaturationValue -= LowHealthDesaturationSpeed * Time.deltaTime;
			if(_lowHealthDesaturationValue < 0.0f)
			{
				_lowHealthDesaturationValue = 0.0f;
				// The component stays enabled and keeps blitting.
				_visible = false;
			}
		}
		
		_lowHealth.SetVector("_Saturation", 
						   Vector4.Lerp(Saturation, LowHealthSaturation, _lowHealthDesaturationValue));
	}
	
	private void UpdateOpacity()
	{
		// Opacity swings between 0.2 and 1.0, and one cycle lasts LowHealthDesaturationSpeed
		// seconds. A speed of 0.5 gives a half-second pulse.
		_opacity = 0.6f + 0.4f * Mathf.Cos (2.0f * Mathf.PI * (1.0f / LowHealthDesaturationSpeed) * Time.time);
		
		_lowHealth.SetFloat ("_Opacity", _opacity);
	}
	
	public void ShaderRender(RenderTexture sourceText)
	{
		Graphics.Blit(sourceText, null, _lowHealth);		
	}
	
	void OnDestroy()
	{
		// Sets the camera back to rendering to the screen before the material is released.
		camera.targetTexture = null;
		if (_lowHealth) DestroyImmediate (_lowHealth);
		_lowHealth = null;
	}
}
