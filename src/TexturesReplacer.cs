/*
 * Swaps material textures for copies loaded from the Resources path CopiedTextures, choosing which
 * textures qualify from Singleton.Quality.CustomTextureQuality. textureMap is built lazily from
 * the batches, keyed by file name without extension, and its values stay null until a copy is
 * loaded and cached. ReplaceTexturesAccordingToQuality walks scene materials and GetTexture serves
 * single lookups, both through LoadReplacingTexture; Clear drops the map so the next call rebuilds
 * it against the current quality.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using PositionInfo = UnityEngine.Component;

public static class TexturesReplacer 
{
    public const string TexturesFolder = "CopiedTextures";

    /// <summary>
    /// Groups asset paths that share one quality threshold; only the file-name part of each path
    /// becomes a key.
    /// </summary>
    private struct TextureImporterBatch
    {
        public CustomTextureQuality MinimalQuality;
        public string[] Textures;        
    }    

    private static TextureImporterBatch[] Batches = new TextureImporterBatch[]     
    {
		new TextureImporterBatch {MinimalQuality = CustomTextureQuality.Medium, 
          Textures=
		new [] {
			"Assets/3D/Objects/Skies/Textures/CHT_night.png", 
			"Assets/3D/Objects/Skies/Textures/DH_midday.png", 
			"Assets/3D/Objects/Skies/Textures/Dusk1.png", 
			"Assets/3D/Objects/Skies/Textures/Dusk2.png", 
			"Assets/3D/Objects/Skies/Textures/Dusk3.png"}},            
		new TextureImporterBatch {MinimalQuality = CustomTextureQuality.High, 
		Textures =
		new [] {
			"Assets/Sprite Atlases/GUICityMap.png", 
			"Assets/Sprite Atlases/GUICityMap2.png", 
			"Assets/Sprite Atlases/GUICityMap3.png", 
			"Assets/Sprite Atlases/GUICityMap4.png", 
			"Assets/Sprite Atlases/GUICommon.png", 
			"Assets/Sprite Atlases/GUICommon2.png", 
			"Assets/Sprite Atlases/GUIHud.png", 
			"Assets/Sprite Atlases/GUIHud2.png", 
			"Assets/Sprite Atlases/GUIHud3.png", 
			"Assets/Sprite Atlases/GUIHud4.png", 
			"Assets/Sprite Atlases/GUIHudAdditive.png", 
			"Assets/Sprite Atlases/GUILocations.png", 
			"Assets/Sprite Atlases/GUIProgressBar.png",
			"Assets/Sprite Atlases/HealthBar.png", 
			"Assets/Sprite Atlases/PlayerHealthBar.png", 
			"Assets/Sprite Atlases/ProgressBar.png", 
			"Assets/Ui/CityMap/map_left.png", 
			"Assets/Ui/CityMap/map_top_right.png", 
			"Assets/Ui/CityMap/map_down_right.png",
			"Assets/Ui/CityMap/LightSpot.png"}},
		new TextureImporterBatch {MinimalQuality = CustomTextureQuality.Medium, 
		Textures = new [] {"Assets/Ui/Common/zombies_back.png"}}
    };

    private static Dictionary<string, Texture2D> textureMap = null;

    private static void InitTextureMap()
    {
        textureMap = new Dictionary<string, Texture2D>();
        foreach (TextureImporterBatch batch in Batches)
        {
            // A batch counts when its MinimalQuality is at or below the current setting under the
            // enum's ordering; for example, Assets/3D/Objects/Skies/Textures/Dusk1.png becomes the
            // key Dusk1.
            if (batch.MinimalQuality <= Singleton.Quality.CustomTextureQuality)
            {
                foreach (string textureName in batch.Textures)
                {
                    string strippedTextureName = Path.GetFileNameWithoutExtension(textureName);
                    textureMap[strippedTextureName] = null;
                }
            }
        }
    }

    public static void Clear()
    {
        textureMap = null;
    }

    public static void ReplaceTexturesAccordingToQuality()
    {
        if (textureMap == null)
        {
            InitTextureMap();
        }

		HashSet<Material> checkedMaterials = new HashSet<Material>();
		// Edits shared materials, so every renderer using a material sees the new texture; the set
		// makes sure each material is handled once, however many renderers share it.
		foreach (Renderer renderer in Object.FindSceneObjectsOfType(typeof(Renderer)))
		{
			foreach (Material material in renderer.sharedMaterials)
			{
				if( material == null )
					continue;
		
				if( !checkedMaterials.Add(material))
					continue;
				
				if( material.mainTexture == null )
					continue;
				
				// Looks up by the current texture's name, so only names listed in enabled batches,
				// such as Dusk1, can match.
				Texture2D texture = LoadReplacingTexture(material.mainTexture.name);
				if (!texture)
					continue;

				material.mainTexture = texture;
				Debug.Log("Replacing texture: " + texture);
            }
        }		
    }

    /// <returns>Return null if replacing texture not found</returns>
    private static Texture2D LoadReplacingTexture(string textureName)
    {
        if (textureMap == null)
        {
            InitTextureMap();
        }

        Texture2D texture;
        if (!textureMap.TryGetValue(textureName, out texture))
        {
            //textureName was not in batches by design
            return null;
        }

        if (texture == null)
        {
            // For the key Dusk1, this loads the Resources path CopiedTextures/Dusk1.
            Object replacingTexture = Resources.Load(TexturesFolder + "/" + textureName);
            if (!replacingTexture)
            {
                //Actually no replacing texture
                textureMap.Remove(textureName);
                return null;
            }

            texture = replacingTexture as Texture2D;
            // An asset that is not a Texture2D returns null but leaves the key with a null value,
            // so the load is tried again on the next call.
            if (!texture)
            {
                return null;
            }

            textureMap[textureName] = texture;
        }

        //Return cached texture
        return texture;
    }     
    
    public static Texture2D GetTexture(string name)
    {
        if (textureMap == null)
        {
            InitTextureMap();
        }

        // Logs only when a copy is already cached for this name.
        if (textureMap.ContainsKey(name) && textureMap[name] != null)
        {
            Debug.LogWarning(string.Format("replaced: {0} -> {1}", name, textureMap[name]));    
        }

        Texture2D replacedTexture;
        // Keys are bare file names, so a name with a folder part, such as Ui/map_left, never
        // matches and goes straight to a plain Resources.Load.
        if (!textureMap.TryGetValue(name, out replacedTexture))
        {
            //noone has requested to replace this texture
            return Resources.Load(name) as Texture2D;
        }

        if (replacedTexture != null)
        {
            //we are already replaced this texture
            return replacedTexture;
        }

        replacedTexture = LoadReplacingTexture(name);
        if (replacedTexture)        
        {
            //we replaced texture with something else
            return replacedTexture;
        }

        return Resources.Load(name) as Texture2D;
    }
}
