// Stand-in for the maker's localization entry point (no translation tables here: ids come back through the manager).
namespace Zenmetor.Localization
{
	public static class Strings
	{
		static readonly LocalizationManager s_manager = new LocalizationManager();

		public static LocalizationManager Manager
		{
			get { return s_manager; }
		}

		public static string Locale = "en";

		public static string GetString(string id)
		{
			return s_manager.GetString(null, id);
		}

		public static string GetParticularString(string context, string id)
		{
			return s_manager.GetString(context, id);
		}

		public static string GetStringFormat(string id, params object[] args)
		{
			return string.Format(GetString(id), args);
		}

		public static string GetParticularStringFormat(string context, string id, params object[] args)
		{
			return string.Format(GetParticularString(context, id), args);
		}
	}
}
