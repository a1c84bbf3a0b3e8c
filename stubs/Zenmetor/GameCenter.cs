// Stand-in for the maker's GameCenter sign-in (no network: the user is not signed in and sign-in fails).
using System;

namespace Zenmetor
{
	public static class GameCenter
	{
		public class LocalUser
		{
			public bool authenticated { get; private set; }

			public void Authenticate(Action<bool> callback)
			{
				if (callback != null)
					callback(authenticated);
			}
		}

		static readonly LocalUser s_localUser = new LocalUser();

		public static LocalUser localUser
		{
			get { return s_localUser; }
		}

		public static void ShowAchievementsUI()
		{
			UnityEngine.Debug.Log("GameCenter: ShowAchievementsUI");
		}
	}
}
