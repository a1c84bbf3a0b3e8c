/*
 * Applies a radial blur by blitting the camera image through a material built from the
 * Mobile/RadialBlur shader. Awake disables the component without image-effect or render-texture
 * support. Start pushes the serialized center and spread to the material, and the setters push
 * later changes only when the material exists.
 */
using UnityEngine;

[RequireComponent (typeof(Camera))]
[ExecuteInEditMode]
public class RadialBlur : MonoBehaviour {
	[SerializeField]
	Vector2 m_center;
	public Vector2 center {
	  set {
			m_center = value;
			if (m_radialBlurMaterial) 
				m_radialBlurMaterial.SetVector("_Center", new Vector4(m_center.x*0.5f + 0.5f, 1.0f - (m_center.y*0.5f + 0.5f), 0, 0));
		}
		get {
			return m_center;
		}
	}
	
	Material m_radialBlurMaterial;
	[SerializeField]
	float m_blurSpread = 3.0f;
	public float blurSpread {
		set {
			m_blurSpread = value;
			if (m_radialBlurMaterial)
				m_radialBlurMaterial.SetFloat("_BlurSpread", -m_blurSpread);
		}
		get {
			return m_blurSpread;
		}
	}
	
	void Awake() 
	{
		if (!SystemInfo.supportsImageEffects)
		{
			enabled = false;
			return;
		}		
		
		if (!SystemInfo.supportsRenderTextures)
		{
			enabled = false;
			return;
		}		
		
		m_radialBlurMaterial = new Material(Shader.Find("Mobile/RadialBlur"));
		m_radialBlurMaterial.hideFlags = HideFlags.HideAndDontSave;
	}
	void Start() 
	{
		m_radialBlurMaterial.SetVector("_Center", new Vector4(m_center.x*0.5f + 0.5f, 1.0f - (m_center.y*0.5f + 0.5f), 0, 0));
		m_radialBlurMaterial.SetFloat("_BlurSpread", -m_blurSpread);
	}

	
	// Called by the camera to apply the image effect
	protected void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		Graphics.Blit(source,destination, m_radialBlurMaterial);
	}

	void OnDestroy() {
		DestroyImmediate( m_radialBlurMaterial );
		m_radialBlurMaterial = null;
	}
}
