/*
 * Blurs the camera image, then adds chromatic aberration and a tinted vignette, drawing from
 * PostEffectManager's OnShaderPostRender event instead of OnRenderImage. OnEnable subscribes
 * ShaderRender and loads a preset chosen by the value passed to setEffect (and setTimer), so those
 * setters must run before the component is enabled. Update fades the vignette tint toward white as
 * a countdown timer advances (for DamageBoost the aberration and blur fade too), and clears
 * isVisible when the timer stops. ShaderRender creates its scratch textures on first use, blurs at
 * quarter size when blur is positive, then blits to the screen. Shader keywords are global, so
 * every instance shares them.
 */
using UnityEngine;

[RequireComponent (typeof(Camera))]
[ExecuteInEditMode]
public class ChromaticAberrationWithVignetting : MonoBehaviour {
	
	public enum AberrationType {
		LONGITUDINAL_HORIZONTAL = 0,
		LONGITUDINAL_VERTICAL = 1,
		LONGITUDINAL_RADIAL = 2,
		LATERAL = 3,
	};
	
	/// <summary>
	/// Indexed by the AberrationType value, so the order must match the enum numbers 0 to 3.
	/// </summary>
	private static readonly string[] ABERRATION_TYPE_KEYWORDS = {
		"LONGITUDINAL_HORIZONTAL", "LONGITUDINAL_VERTICAL", "LONGITUDINAL_RADIAL", "LATERAL",
	};
	/// <summary>
	/// Index 0 is used when vignetting is off and 1 when it is on.
	/// </summary>
	private static readonly string[] VIGNETTING_KEYWORDS = {
		"VIGNETTING_OFF", "VIGNETTING_ON",
	};
	
	[SerializeField] private float m_chromaticAberration = 2.0f;
	
	[SerializeField] private AberrationType m_aberrationType = AberrationType.LATERAL;
	
	public AberrationType aberrationType {
		get { return m_aberrationType; }
		// The old keyword is disabled before the field changes so that only one aberration keyword
		// stays enabled globally.
		set { if (m_material) Shader.DisableKeyword(ABERRATION_TYPE_KEYWORDS[(int)m_aberrationType]);
			  m_aberrationType = value; 
			  if (m_material) Shader.EnableKeyword(ABERRATION_TYPE_KEYWORDS[(int)m_aberrationType]);
		}
	}
	
	public float chromaticAberration {
		get { return m_chromaticAberration; }
		set { m_chromaticAberration = value;
			  if (m_material) m_material.SetFloat("_ChromaticAberration", m_chromaticAberration);
		}
	}
	
	[SerializeField] private bool m_vignetting = false;
	
	public bool vignetting {
		get { return m_vignetting; }
		set { if (m_material) Shader.DisableKeyword(VIGNETTING_KEYWORDS[m_vignetting ? 1 : 0]);
			  m_vignetting = value;
			  if (m_material) Shader.EnableKeyword(VIGNETTING_KEYWORDS[m_vignetting ? 1 : 0]);
		}
	}
	
	[SerializeField] private Color m_vignetteColor = Color.black;
	
	public Color vignetteColor {
		get { return m_vignetteColor; }
		set { m_vignetteColor = value;
			  // The shader gets the inverse of the color: black (0,0,0) is sent as (1,1,1), and
			  // white is sent as zero.
			  if (m_material) m_material.SetColor("_VignetteColor", Color.white - m_vignetteColor);
		}
	}
	
	[SerializeField] float m_blur;
	
	public float blur {
		get { return m_blur; }
		set { 
			m_blur = value; 
			// A negative value is clamped to zero and the scratch textures are freed; ShaderRender
			// rebuilds them because m_fullRezColor becomes null.
			if( m_blur < 0.0f ) //can't go negative
			{
				m_blur = 0.0f;
				DestroyBlurTemps();
			}
			if( m_material ) m_material.SetFloat("_Blur", m_blur);
		}
	}
	
	[SerializeField] private float m_blurSpread = 1.5f;
	
	public float blurSpread
	{
		get { return m_blurSpread; }
		set 
		{
			m_blurSpread = value;
			if( m_blurSpread < 0.0f )
				m_blurSpread = 0.0f;
		}
	}
	
	bool _visible = false;
	public bool isVisible { get {return _visible;}}
	
	private PostEffectManager.PostEffect _curEffect;
	/// <summary>
	/// Read only in OnEnable, so a new value takes effect the next time the component is enabled.
	/// </summary>
	public PostEffectManager.PostEffect setEffect {set {_curEffect = value;}}
	
	private float _timer = 10.0f;
	/// <summary>
	/// Used only as the length of the DamageBoost countdown.
	/// </summary>
	public float setTimer {set {_timer = value;}}
	
	public Shader ChromaticAberrationShader;
	public Shader BlurShader;
	
	
	/// <summary>
	/// When either check fails, the materials are never created.
	/// </summary>
	void Awake()
	{
		if (!SystemInfo.supportsImageEffects) 
		{
			enabled = false;
			return;
		}
		// disable if we don't support render textures very well
		if (!SystemInfo.supportsRenderTextures) 
		{
			enabled = false;
			return;
		}

		m_material = new Material(ChromaticAberrationShader);
		// HideAndDontSave keeps the materials out of the hierarchy and out of scene saves.
		m_material.hideFlags = HideFlags.HideAndDontSave;
		
		m_separableBlurMaterial = new Material( BlurShader );
		m_separableBlurMaterial.hideFlags = HideFlags.HideAndDontSave;
	}
	
	private Material m_material;
	private Material m_separableBlurMaterial;
	
	void Start() 
	{
		// Every aberration keyword is cleared before the selected one is enabled, because keywords
		// are global and another instance may have left one set.
		for (int i = 0; i < ABERRATION_TYPE_KEYWORDS.Length; i++) Shader.DisableKeyword(ABERRATION_TYPE_KEYWORDS[i]);
		Shader.EnableKeyword(ABERRATION_TYPE_KEYWORDS[(int)m_aberrationType]);
		m_material.SetFloat("_ChromaticAberration", m_chromaticAberration);
		for (int i = 0; i < VIGNETTING_KEYWORDS.Length; i++) Shader.DisableKeyword(VIGNETTING_KEYWORDS[i]);
		Shader.EnableKeyword(VIGNETTING_KEYWORDS[(int)(m_vignetting ? 1 : 0)]);
		// Sends the same inverted color as the vignetteColor setter.
		m_material.SetColor("_VignetteColor", Color.white - m_vignetteColor);
		
		m_material.SetFloat("_Blur", m_blur);
	}
	
	private Color _startColor;
	private CountdownTimer _shakingTimer;
	private void Update()
	{
		AbberationEffectUpdate();
	}
	
	private void OnEnable()
	{
		_visible = true;
		PostEffectManager manager = GetComponent<PostEffectManager>();
		manager.OnShaderPostRender += ShaderRender;
		// The presets assign most backing fields directly, so the property setters' keyword and
		// material updates don't run for those fields. Only vignetteColor goes through its setter.
		switch(_curEffect)
		{
		case PostEffectManager.PostEffect.Bomber:
			// Bomber, Charger and DamageBoost create a timer whose Progress drives the fade in
			// AbberationEffectUpdate. Dying and Resurrect create none, and AbberationEffectUpdate
			// never reads the timer for them.
			_shakingTimer = new CountdownTimer(2);
			m_chromaticAberration = 0;
			
			m_vignetting = true;
			// _startColor is the tint that the fade starts from.
			_startColor = new Color(0.86f, 0.91f, 0.2f);
			vignetteColor = _startColor;
			
			m_blur = 8.0f;
			m_blurSpread = 0.6f;
			break;
		case PostEffectManager.PostEffect.Charger:
			_shakingTimer = new CountdownTimer(1);
			m_chromaticAberration = 0;
			
			m_vignetting = true;
			_startColor = new Color(0.95f, 0.68f, 0.64f);
			vignetteColor = _startColor;
			
			m_blur = 6.5f;
			m_blurSpread = 0.25f;
			break;
		case PostEffectManager.PostEffect.DamageBoost:
			_shakingTimer = new CountdownTimer(_timer);
			m_aberrationType = AberrationType.LATERAL;
			m_chromaticAberration = 10;
			
			m_vignetting = true;
			_startColor = new Color(0.61f, 0.59f, 0.8f);
			vignetteColor = _startColor;
			
			m_blur = 1.5f;
			m_blurSpread = 0.6f;
			break;
		case PostEffectManager.PostEffect.Dying:
			m_aberrationType = AberrationType.LONGITUDINAL_RADIAL;
			m_chromaticAberration = 2;
			
			m_vignetting = true;
			_startColor = new Color(0.25f, 0, 0, 1);
			vignetteColor = _startColor;
			
			m_blur = 3;
			m_blurSpread = 1.0f;
			break;
		case PostEffectManager.PostEffect.Resurrect:
			m_aberrationType = AberrationType.LONGITUDINAL_RADIAL;
			m_chromaticAberration = 10;
			
			m_vignetting = false;
			
			m_blur = 1.0f;
			m_blurSpread = 1.0f;
			break;
			
		default:
			break;
		}
	}
	
	private void OnDisable()
	{
		PostEffectManager manager = GetComponent<PostEffectManager>();
		manager.OnShaderPostRender -= ShaderRender;
		// Update doesn't run while the component is disabled, and OnEnable creates a new timer for
		// every effect that reads one.
		_shakingTimer = null;
		_visible = false;
	}
	
	
	private void AbberationEffectUpdate()
	{
		// Each frame starts again from _startColor, so the lerp is measured from the preset color
		// and doesn't build on the previous frame's result.
		Vector3 colorVec = new Vector3(_startColor.r, _startColor.g, _startColor.b);
		
		if(_curEffect == PostEffectManager.PostEffect.Bomber ||
		   _curEffect == PostEffectManager.PostEffect.Charger)
		{
			// For example, Bomber's start color (0.86, 0.91, 0.2) at a progress of 0.5 gives
			// (0.93, 0.955, 0.6).
			colorVec = Vector3.Lerp(colorVec, new Vector3(1, 1, 1), _shakingTimer.Progress());
			this.vignetteColor = new Color(colorVec.x, colorVec.y, colorVec.z);
			// Once the timer stops, isVisible turns false, but the component stays enabled.
			_visible = _shakingTimer.IsRunning();
		}
		else if(_curEffect == PostEffectManager.PostEffect.DamageBoost)
		{
			// The fourth power keeps aberration and blur near full for most of the timer. At a
			// progress of 0.5 the value is 0.0625, so aberration is 9.375 and blur is about 1.41.
			float progress = Mathf.Pow(_shakingTimer.Progress(), 4);
			m_chromaticAberration = 10 * (1 - progress);
			colorVec = Vector3.Lerp(colorVec, new Vector3(1, 1, 1), _shakingTimer.Progress());
			this.vignetteColor = new Color(colorVec.x, colorVec.y, colorVec.z);
			m_blur = 1.5f * (1 - progress);
			_visible = _shakingTimer.IsRunning();
		}
	}
	
	RenderTexture m_fullRezColor = null;
	RenderTexture m_halfRezColor = null;
	RenderTexture m_quarterRezColor = null;
	RenderTexture m_secondQuarterRezColor = null;
	public void ShaderRender(RenderTexture sourceText)
	{
		// Scratch textures are created on first use and whenever the source size changes. A
		// 1920x1080 source gives 960x540 half-size targets and 480x270 quarter-size targets.
		if( m_fullRezColor == null || m_fullRezColor.width != sourceText.width || m_fullRezColor.height != sourceText.height )
		{
			m_fullRezColor				= new RenderTexture( sourceText.width, sourceText.height, 0 );
			m_halfRezColor				= new RenderTexture( sourceText.width / 2, sourceText.height / 2, 0 );
			m_quarterRezColor			= new RenderTexture( sourceText.width / 4, sourceText.height / 4, 0 );
			m_secondQuarterRezColor		= new RenderTexture( sourceText.width / 4, sourceText.height / 4, 0 );
			
			// The aberration material reads the blurred quarter-size image through _BlurTex.
			m_material.SetTexture("_BlurTex", m_quarterRezColor);
		}
		
		if( m_blur > 0.0f )
		{ 
			// Downsamples in two steps, to half size and then to quarter size.
			Graphics.Blit( sourceText, m_halfRezColor );
			Graphics.Blit( m_halfRezColor, m_quarterRezColor );
		
			// Runs once: a horizontal pass and then a vertical pass with pass 1 of the blur
			// material. The image goes back and forth between the two quarter textures, so the
			// result ends in m_quarterRezColor.
			for( int i = 0; i < 1; i++ )
			{
				m_separableBlurMaterial.SetVector("offsets", new Vector4( m_blurSpread, 0.0f, 0.0f, 0.0f) );
				Graphics.Blit( m_quarterRezColor, m_secondQuarterRezColor, m_separableBlurMaterial, 1 );
				
				m_separableBlurMaterial.SetVector("offsets", new Vector4( 0.0f, m_blurSpread, 0.0f, 0.0f ) );
				Graphics.Blit( m_secondQuarterRezColor, m_quarterRezColor, m_separableBlurMaterial, 1 );
			}
			
			// Pass 0 combines the source with the blurred texture at full size, and that result
			// becomes the input of the final blit.
			Graphics.Blit(sourceText, m_fullRezColor, m_material, 0);
			sourceText = m_fullRezColor; //render it out
		}
		
		
		// Pass 1 draws aberration and vignette straight to the screen (null target). When both are
		// off, the frame is copied unchanged.
		if (m_chromaticAberration != 0.0f || m_vignetting)
			Graphics.Blit(sourceText, null, m_material, 1);
		else
			Graphics.Blit(sourceText, null, null);
	}
	
	/// <summary>
	/// Destroys the four scratch textures and sets their fields to null, so ShaderRender rebuilds
	/// them on its next call.
	/// </summary>
	void DestroyBlurTemps()
	{
		if( m_fullRezColor != null )
		{
			DestroyImmediate( m_fullRezColor );
			m_fullRezColor = null;
		}
		if( m_halfRezColor != null )
		{
			DestroyImmediate( m_halfRezColor );
			m_halfRezColor = null;
		}
		if( m_quarterRezColor != null )
		{
			DestroyImmediate( m_quarterRezColor );
			m_quarterRezColor = null;
		}
		if( m_secondQuarterRezColor != null )
		{
			DestroyImmediate( m_secondQuarterRezColor );
			m_secondQuarterRezColor = null;
		}
	}
	
	void OnDestroy()
	{
		if (m_material) DestroyImmediate (m_material);
		m_material = null;
		
		DestroyBlurTemps();
	}
}
