// Stand-in for the GUI add-on's IEZDragDrop (add-on not available here): a draggable control.
public interface IEZDragDrop
{
}
