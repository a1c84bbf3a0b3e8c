// Stand-in for the maker's remote notification server response (no server here, so none is ever sent).
namespace Zenmetor.PushNotifications.Remote
{
	public class RemoteNotificationResponseEventArgs : System.EventArgs
	{
	}
}
