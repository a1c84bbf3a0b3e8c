// Stand-in for the GUI add-on's FontStore (add-on not available here): one SpriteFont per font definition.
using System.Collections.Generic;
using UnityEngine;

public static class FontStore
{
	static readonly Dictionary<TextAsset, SpriteFont> s_fonts = new Dictionary<TextAsset, SpriteFont>();

	public static SpriteFont GetFont(TextAsset fontDef)
	{
		if (fontDef == null)
			return null;
		SpriteFont font;
		if (!s_fonts.TryGetValue(fontDef, out font))
		{
			font = new SpriteFont(fontDef);
			s_fonts[fontDef] = font;
		}
		return font;
	}
}
