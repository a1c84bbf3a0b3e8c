// Stand-in for the GUI add-on's SpriteText (add-on not available here): holds its text, colour, size and layout and
// measures it with a fixed glyph width (no font art here); draws nothing.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class SpriteText : MonoBehaviour
{
	public enum Alignment_Type
	{
		Left,
		Center,
		Right
	}

	public enum Anchor_Pos
	{
		Upper_Left,
		Upper_Center,
		Upper_Right,
		Middle_Left,
		Middle_Center,
		Middle_Right,
		Lower_Left,
		Lower_Center,
		Lower_Right
	}

	// Glyph advance as a share of the character size.
	const float GlyphWidth = 0.6f;

	// Inline colour tags such as [#FFFF00] and the text of Color.ToString(), which take no room.
	static readonly Regex ColorTags = new Regex(@"\[#[0-9A-Fa-f]{6,8}\]|RGBA\([^)]*\)");

	public string text = string.Empty;
	public TextAsset font;
	public float characterSize = 1f;
	public float lineSpacing = 1.1f;
	public float maxWidth;
	public Anchor_Pos anchor = Anchor_Pos.Upper_Left;
	public Alignment_Type alignment = Alignment_Type.Left;
	public Color color = Color.white;
	public bool isClone;

	public string Text
	{
		get { return text; }
		set { text = value ?? string.Empty; }
	}

	public Color Color
	{
		get { return color; }
		set { color = value; }
	}

	public Anchor_Pos Anchor
	{
		get { return anchor; }
		set { anchor = value; }
	}

	public void SetColor(Color c)
	{
		color = c;
	}

	public void SetCharacterSize(float size)
	{
		characterSize = size;
	}

	public void Hide(bool tf)
	{
		Renderer r = GetComponent<Renderer>();
		if (r != null)
			r.enabled = !tf;
	}

	// The text as laid out: wrapped at maxWidth (when set), colour tags kept.
	public string DisplayString
	{
		get { return string.Join("\n", WrapLines().ToArray()); }
	}

	public int GetDisplayLineCount()
	{
		return WrapLines().Count;
	}

	public float BaseHeight
	{
		get { return characterSize; }
	}

	public float LineSpan
	{
		get { return characterSize * lineSpacing; }
	}

	public float TotalWidth
	{
		get
		{
			float w = 0f;
			foreach (string line in WrapLines())
				w = Mathf.Max(w, Measure(line));
			return w;
		}
	}

	// Local position of the bottom-right corner of the laid-out text, given the anchor.
	public Vector2 BottomRight
	{
		get
		{
			float w = TotalWidth;
			float h = BaseHeight + LineSpan * (GetDisplayLineCount() - 1);
			float left = 0f, top = 0f;
			switch (anchor)
			{
				case Anchor_Pos.Upper_Center: case Anchor_Pos.Middle_Center: case Anchor_Pos.Lower_Center:
					left = -w * 0.5f; break;
				case Anchor_Pos.Upper_Right: case Anchor_Pos.Middle_Right: case Anchor_Pos.Lower_Right:
					left = -w; break;
			}
			switch (anchor)
			{
				case Anchor_Pos.Middle_Left: case Anchor_Pos.Middle_Center: case Anchor_Pos.Middle_Right:
					top = h * 0.5f; break;
				case Anchor_Pos.Lower_Left: case Anchor_Pos.Lower_Center: case Anchor_Pos.Lower_Right:
					top = h; break;
			}
			return new Vector2(left + w, top - h);
		}
	}

	float Measure(string line)
	{
		return ColorTags.Replace(line, string.Empty).Length * characterSize * GlyphWidth;
	}

	List<string> WrapLines()
	{
		List<string> lines = new List<string>();
		foreach (string paragraph in text.Split('\n'))
		{
			if (maxWidth <= 0f || Measure(paragraph) <= maxWidth)
			{
				lines.Add(paragraph);
				continue;
			}
			StringBuilder line = new StringBuilder();
			foreach (string word in paragraph.Split(' '))
			{
				string candidate = line.Length == 0 ? word : line + " " + word;
				if (line.Length > 0 && Measure(candidate) > maxWidth)
				{
					lines.Add(line.ToString());
					line.Length = 0;
					line.Append(word);
				}
				else
				{
					line.Length = 0;
					line.Append(candidate);
				}
			}
			lines.Add(line.ToString());
		}
		return lines;
	}
}
