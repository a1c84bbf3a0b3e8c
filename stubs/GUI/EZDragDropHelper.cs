// Stand-in for the GUI add-on's EZDragDropHelper (add-on not available here): only its delegate type is used.
public class EZDragDropHelper
{
	public delegate void DragDrop_InternalDelegate(EZDragDropParams parms);
}
