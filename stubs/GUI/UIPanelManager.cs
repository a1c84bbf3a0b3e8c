// Stand-in for the GUI add-on's UIPanelManager (add-on not available here): a panel that manages panels; only its
// show modes are used.
public class UIPanelManager : UIPanelBase
{
	public enum SHOW_MODE
	{
		BringInForward,
		BringInBack,
		DismissForward,
		DismissBack
	}
}
