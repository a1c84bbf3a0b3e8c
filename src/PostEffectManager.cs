using UnityEngine;
using System.Collections.Generic;
using System.Linq;

// набор полноэкранных эффектов
public class PostEffectManager : MonoBehaviour
{
	public enum PostEffect
	{
		Normal			= 0,
		Dying			= 1,
		Resurrect		= 2,
		Charger			= 3,
		Bomber			= 4,
		DamageBoost		= 5,
		LowHealth		= 6,
		Count			= 7
	}
	
	public enum PostEffectShader
	{
		NoShader		= 0,
		Bloom			= 1,
		LowHealth		= 2,
		Abberation		= 3
	}
	
	// -----------------------------------------------------------
	
	public delegate void	ShaderPostRender(RenderTexture sourceText);
	/// <summary>
	/// A no-op default lets OnPostRender call this without a null check.
	/// </summary>
	public ShaderPostRender OnShaderPostRender = ( (a) => { return ; });
	
	private RenderTexture _screenTexture;
	/// <summary>
	/// Starting at Count keeps the first SetPostEffect(Normal, 0) in Start from being dropped as
	/// "same effect".
	/// </summary>
	private PostEffect    _currentEffect = PostEffect.Count;
	private bool          _effectState = false;
	private static readonly string TEXTURE_NAME = "__CaptureTexture";
	
	// -----------------------------------------------------------
	private LowHealth _lowHealthEffect;
	private ChromaticAberrationWithVignetting _chromaticAberrationEffect;
	private MobileBloom _bloomEffect;
	// -----------------------------------------------------------
	
	void Awake ()
	{
		// All three components must be on this object. Update and OffPostEffectShaders use them
		// without null checks.
		_chromaticAberrationEffect = GetComponent<ChromaticAberrationWithVignetting>();
		_lowHealthEffect = GetComponent<LowHealth>();
		_bloomEffect = GetComponent<MobileBloom>();
		_screenTexture = null;
	
	}

	// -----------------------------------------------------------
	void Update()
	{
		UpdateAbberation();
		UpdateLowHealth();
		
	}
	
	void Start ()
	{
		SetPostEffect(PostEffect.Normal, 0);		
	}
	
	// -----------------------------------------------------------
	public void OnLowHealth(bool lowHealth)
	{
		if (lowHealth)
		{
			// Low health only starts from Normal and never replaces a running effect.
			if (!_lowHealthEffect.isVisible && _currentEffect == PostEffect.Normal)
				SetPostEffect(PostEffect.LowHealth, 0);
		}
		else
		{
			if (_lowHealthEffect.isVisible)
			{
				// While visible, the effect is only told to end. UpdateLowHealth switches to
				// Normal once it becomes invisible.
				_lowHealthEffect.IsLowHealth = false;
			}
			else if (_currentEffect == PostEffect.LowHealth)
			{
				SetPostEffect(PostEffect.Normal, 0);
			}
		}			
	}
	
	// -----------------------------------------------------------
	void UpdateAbberation()
	{
		// если эффект закончился отключаем шейдер
		if (!_chromaticAberrationEffect.isVisible && _chromaticAberrationEffect.enabled)
			SetPostEffect(PostEffect.Normal, 0);
	}

	// -----------------------------------------------------------
	void UpdateLowHealth()
	{
		// если эффект закончился отключаем шейдер
		if (!_lowHealthEffect.isVisible && _lowHealthEffect.enabled)
			SetPostEffect(PostEffect.Normal, 0);
	}
	
	// -----------------------------------------------------------
	void SetShader( PostEffectShader shaderSet  )
	{									
		// Turning everything off first means at most one of the three effects is ever enabled.
		OffPostEffectShaders();

		// Any shader sends the camera to the offscreen texture. NoShader sends it back to the
		// screen.
		SetCameraTexture( !( shaderSet == PostEffectShader.NoShader) );				
		
		switch (shaderSet)
		{
		case PostEffectShader.Abberation:
			_chromaticAberrationEffect.enabled = true;
			break;
		case PostEffectShader.Bloom:
			_bloomEffect.enabled = true;
			break;
		case PostEffectShader.LowHealth:
			_lowHealthEffect.enabled = true;
			break;
		case PostEffectShader.NoShader:
			break;
		}
		
	}
	// -----------------------------------------------------------
	public void SetPostEffect(PostEffect effectSet, float duration)
	{
		// лимит на время анимации
		if (duration < 0 )
			effectSet = _currentEffect;
	

		// скинули таймер
		if (  effectSet == _currentEffect && duration >= 0  )	return;
		
		// Dying is checked before the busy test below, so it overrides any running effect.
		if (effectSet == PostEffect.Dying)
		{
			if (_chromaticAberrationEffect == null || !(Singleton.Quality.ChromaticAberrations))
			{
				SetShader(PostEffectShader.NoShader);
				_currentEffect = PostEffect.Normal;
				return ;
			}
			
			_currentEffect = effectSet;
			_chromaticAberrationEffect.setEffect = effectSet;
			SetShader(PostEffectShader.Abberation);
			return;
		}
		// Any other effect cannot replace a running non-Normal one. A negative duration, which
		// re-applies the current effect, skips this check.
		if (_currentEffect != PostEffect.Normal && effectSet != PostEffect.Normal && duration >= 0)	return;

		// включаем низкий запас жизней
		if (effectSet == PostEffect.LowHealth)
		{
			if (_lowHealthEffect == null || !(Singleton.Quality.LowHealthEffect))
			{
				_currentEffect = PostEffect.Normal;
				return ;
			}
		
			_currentEffect = effectSet;
			SetShader(PostEffectShader.LowHealth);
			return;
		}		
		
		if ( effectSet == PostEffect.Bomber
		 || effectSet == PostEffect.Charger
		 || effectSet == PostEffect.DamageBoost
		 || effectSet == PostEffect.Resurrect )
		{
			if (_chromaticAberrationEffect == null || !(Singleton.Quality.ChromaticAberrations))
			{
				SetShader(PostEffectShader.NoShader);
				_currentEffect = PostEffect.Normal;
				return ;
			}
		
			_currentEffect = effectSet;
			_chromaticAberrationEffect.setEffect = effectSet;
			// Only these four effects get a timer. Dying is set without one.
			_chromaticAberrationEffect.setTimer = duration;
			SetShader(PostEffectShader.Abberation);
			return;
		}
							
		// Normal, and anything not handled above, ends here with no shader.
		_currentEffect = effectSet;
		SetShader(PostEffectShader.NoShader);	
	}
	
	void CreateRenderTexture( out RenderTexture renderTexture, int Width, int Height, int DepthBits, FilterMode filterMode )
	{
		renderTexture = new RenderTexture( Width, Height, DepthBits, RenderTextureFormat.Default );
		renderTexture.Create();
		renderTexture.name = TEXTURE_NAME;
		renderTexture.hideFlags = HideFlags.DontSave;
        renderTexture.filterMode = filterMode;
	}
	
	// -----------------------------------------------------------

	public void SetCameraTexture(bool setText)
	{
		if( setText )
			{
			if( _screenTexture == null )	
				{ 
				// Created once at the screen size of that moment and reused after that, even if
				// the resolution changes.
				CreateRenderTexture(out _screenTexture, Screen.width, Screen.height, 16, FilterMode.Point);				
				}
			camera.targetTexture = _screenTexture;
			}
		else 
			{
			camera.targetTexture = null;
			}
	}

	// -----------------------------------------------------------
	void OffPostEffectShaders()
	{		
		_lowHealthEffect.enabled = false;		
		_chromaticAberrationEffect.enabled = false;		
		_bloomEffect.enabled = false;
	}
		
	// -----------------------------------------------------------
	void OnPostRender()
	{
		// Listeners get null until some shader has first been set.
		OnShaderPostRender( _screenTexture );		
	}
	
	// -----------------------------------------------------------
	void OnDestroy()
	{
		if( _screenTexture != null )
		{
			if( camera != null && camera.targetTexture == _screenTexture )
				camera.targetTexture = null;
			_screenTexture.Release();
			Destroy(_screenTexture);
			_screenTexture = null;
		}
	}
	
	// -----------------------------------------------------------
}

/// <summary>
/// Swaps each child's reflective lightmapped materials for copies that carry EnvironmentMap, and
/// then removes itself.
/// </summary>
public class SceneEnvironment : MonoBehaviour
{
	/// <summary>
	/// When this is empty nothing is replaced, but the component is still destroyed.
	/// </summary>
	public Cubemap EnvironmentMap;
	
	// Caching dictionary.
	// Maps from shared material to material processed by this SceneEnvironment.
	Dictionary<Material, Material> _sharedMaterialsMap = new Dictionary<Material, Material>();
	
	// Awake()
	void Awake()
	{
		// Only process if an environment map is specified.
		if (EnvironmentMap)
		{
			// Gets all the children renderers attached to this gameobject.
			Renderer[] childRenderers = GetComponentsInChildren<Renderer>();
			
			// Go through all the renderers.
			foreach (Renderer childRenderer in childRenderers)
			{
				// Go through all the sharedMaterials assigned to this renderer.
				for(int i = 0; i < childRenderer.sharedMaterials.Length; i++)
				{
					// Get a sharedMaterial.
					Material sharedMaterial = childRenderer.sharedMaterials[i];
					
					// If the sharedMaterial utilizes our Reflective Lightmapped shader.
					if (sharedMaterial.shader.name == "CKZ2/Lightmap-ReflectiveCubemap")
					{
						// Check if we have a cached material for the shared material.
						Material environmentMaterial = null;
						
						// Retrieve environment material.
						_sharedMaterialsMap.TryGetValue(sharedMaterial, out environmentMaterial);

						// If environment material does not exist, create a new one.
						if (environmentMaterial == null)
						{
							// We create a copy of the shared material, and set the
							// copy as our generated material.
							environmentMaterial = new Material(sharedMaterial);
							
							// Sets the environmental map.
							environmentMaterial.SetTexture("_EnvTex", EnvironmentMap);

							// NOTE: We don't want users to stare at the generated
							// blank shaders in the Editor, so we want to hide them
							// from the Hierarchy / Project / whatever.
							// Also, generated materials are useless outside of this
							// component anyway.
							environmentMaterial.hideFlags = HideFlags.HideAndDontSave;
							
							// Write to instantiated materials Caching dictionary.
							// (This makes it so that we only process every shared material once).
							_sharedMaterialsMap[sharedMaterial] = environmentMaterial;
						}
						
						// Replace the shared material with the new one.
						Material[] newRendererMaterials = childRenderer.sharedMaterials;
						// sharedMaterials returns a copy of the array, so the change only takes
						// effect once the array is assigned back.
						newRendererMaterials[i] = environmentMaterial;
						childRenderer.sharedMaterials = newRendererMaterials;
					}
				}
			}
		}
		
		// "Disable" the script.
		// Joking aside, we need to delete the script but we don't want the instantiated
		// objects to be deleted, so we assign the VANISH flag on all generated materials.
		GameObject.Destroy(this);
	}
}
