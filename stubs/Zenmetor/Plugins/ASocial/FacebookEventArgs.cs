// Stand-in for the maker's Facebook login result.
namespace Zenmetor.Plugins.ASocial
{
	/// <summary>
	/// Carries one login status, read through GetStatus.
	/// </summary>
	public class FacebookEventArgs : System.EventArgs
	{
		public enum FaceBookLoginStatus
		{
			Success,
			Cancelled,
			Failed
		}

		readonly FaceBookLoginStatus _status;

		public FacebookEventArgs(FaceBookLoginStatus status)
		{
			_status = status;
		}

		public FaceBookLoginStatus GetStatus()
		{
			return _status;
		}
	}
}
