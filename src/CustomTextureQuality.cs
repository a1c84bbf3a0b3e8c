// Missing game enum: the texture quality levels TexturesReplacer picks textures for.
public enum CustomTextureQuality
{
	Medium,
	High
}
