/*
 * A camera image effect that blits each frame through a material built lazily from blurShader,
 * passing one threshold and two blur distances. It logs how long the Blit call took. Start
 * disables the component when image effects or the shader are unsupported. OnDisable destroys the
 * material, and the getter rebuilds it when it is next used.
 */
using UnityEngine;

[AddComponentMenu ("Test Image Effect 2")]
[RequireComponent (typeof(Camera))]
public class PostEffectBlur : MonoBehaviour 
{
	public Shader blurShader;
	private Material m_BlurMaterial = null;
	public float threshold1 = 0.9f;
	public float blurDist1 = 1f;
	public float blurDist2 = 3.0f;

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
	
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		blurMaterial.SetFloat("_Treshold1", threshold1);
		blurMaterial.SetFloat("_blurDist1", blurDist1);
		blurMaterial.SetFloat("_blurDist2", blurDist2);
		float start = Time.realtimeSinceStartup;
		Graphics.Blit(source, destination, blurMaterial);
		Debug.Log(string.Format("Blur {0:0.#########}", Time.realtimeSinceStartup - start));
	}
}
