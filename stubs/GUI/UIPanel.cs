// Stand-in for the GUI add-on's UIPanel (add-on not available here): a plain panel.
public class UIPanel : UIPanelBase
{
}
