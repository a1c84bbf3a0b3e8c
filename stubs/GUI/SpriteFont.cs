// Stand-in for the GUI add-on's SpriteFont (add-on not available here): the set of characters a font definition
// (BMFont text format, "char id=N" lines) can draw.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class SpriteFont
{
	readonly HashSet<int> m_chars = new HashSet<int>();

	public SpriteFont(TextAsset def)
	{
		foreach (string line in def.text.Split('\n'))
		{
			string l = line.Trim();
			if (!l.StartsWith("char "))
				continue;
			foreach (string field in l.Split(' '))
			{
				int id;
				if (field.StartsWith("id=") && int.TryParse(field.Substring(3), out id))
					m_chars.Add(id);
			}
		}
	}

	public string RemoveUnsupportedCharacters(string str)
	{
		StringBuilder sb = new StringBuilder();
		foreach (char c in str)
			if (c == '\n' || m_chars.Contains(c))
				sb.Append(c);
		return sb.ToString();
	}
}
