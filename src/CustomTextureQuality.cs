/// <summary>
/// The texture quality levels TexturesReplacer picks textures for.
/// </summary>
public enum CustomTextureQuality
{
	Medium,
	High
}
