// Stand-in for the maker's Facebook plugin (no network): Login answers Cancelled and stays logged out,
// unless a test sets TestLoginAnswer; posts and requests are written to the log.
using System;

namespace Zenmetor.Plugins.ASocial
{
	public class Facebook
	{
		public static FacebookEventArgs.FaceBookLoginStatus TestLoginAnswer = FacebookEventArgs.FaceBookLoginStatus.Cancelled;

		static bool s_loggedIn;

		public static event EventHandler<FacebookEventArgs> FacebookLoginHandler;

		protected Facebook()
		{
		}

		public static void Init()
		{
			UnityEngine.Debug.Log("Facebook: Init");
		}

		public static bool IsLoggedIn()
		{
			return s_loggedIn;
		}

		public static void Login(string[] permissions)
		{
			s_loggedIn = TestLoginAnswer == FacebookEventArgs.FaceBookLoginStatus.Success;
			UnityEngine.Debug.Log("Facebook: Login " + string.Join(",", permissions ?? new string[0]) + " -> " + TestLoginAnswer);
			EventHandler<FacebookEventArgs> handler = FacebookLoginHandler;
			if (handler != null)
				handler(null, new FacebookEventArgs(TestLoginAnswer));
		}

		public static void ExtendAccess()
		{
		}

		public static void PostWithDialog(string[] parameters)
		{
			UnityEngine.Debug.Log("Facebook: PostWithDialog " + string.Join(",", parameters ?? new string[0]));
		}

		public static void Request(string[] parameters)
		{
			UnityEngine.Debug.Log("Facebook: Request " + string.Join(",", parameters ?? new string[0]));
		}
	}
}
