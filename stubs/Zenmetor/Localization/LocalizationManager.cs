// Stand-in for the maker's localization manager: an untranslated id goes through UntranslatedStringHandler, then StringDecorator.
using System;

namespace Zenmetor.Localization
{
	public class LocalizationManager
	{
		public Func<string, string, string, string> StringDecorator;
		public Func<string, string, string> UntranslatedStringHandler;

		public string GetString(string context, string id)
		{
			string result = UntranslatedStringHandler != null ? UntranslatedStringHandler(context, id) : id;
			if (StringDecorator != null)
				result = StringDecorator(context, id, result);
			return result;
		}
	}
}
