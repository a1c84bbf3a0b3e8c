/*
 * Reads the build_tag text resource once and caches its trimmed text, or an empty string if the
 * resource is absent.
 */
using UnityEngine;

public class BuildTag {
	private static string _buildTag;

	public static string Get() {
		if (_buildTag == null) {
			var res = Resources.Load("build_tag") as TextAsset;
			if (res != null)
				_buildTag = res.text;
			if (_buildTag == null)
				_buildTag = string.Empty;
			_buildTag = _buildTag.Trim();
		}
		return _buildTag;
	}
}
