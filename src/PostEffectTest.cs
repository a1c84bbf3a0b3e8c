/*
 * A camera image effect that blits each frame through a material built lazily from blurShader,
 * passing two thresholds every frame. Start disables the component when image effects or the
 * shader are unsupported. OnDisable destroys the material, and the blurMaterial getter rebuilds it
 * on next use.
 */
using UnityEngine;

[AddComponentMenu ("Test Image Effect 1")]
[RequireComponent (typeof(Camera))]
public class PostEffectTest : MonoBehaviour 
{
	public Shader blurShader;
	private Material m_BlurMaterial = null;
	
	protected Material blurMaterial 
	{
		get 
		{
			if (m_BlurMaterial == null) 
			{
				m_BlurMaterial = new Material(blurShader);
				m_BlurMaterial.hideFlags = HideFlags.DontSave;
			}
			
			return m_BlurMaterial;
		}
	}
	
	protected void OnDisable() 
	{
		if( m_BlurMaterial )
			DestroyImmediate( m_BlurMaterial );
	}

	protected void Start () 
	{
		if (!SystemInfo.supportsImageEffects) 
		{
			enabled = false;
			return;
		}
		
		if (!blurMaterial.shader.isSupported) 
		{
			enabled = false;
		}
	}

	public float threshold1 = 0.3f;
	public float threshold2 = 0.3f;
	
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		blurMaterial.SetFloat("_Treshold1", threshold1);
		blurMaterial.SetFloat("_Treshold2", threshold2);	
		Graphics.Blit(source, destination, blurMaterial);
	}

}
