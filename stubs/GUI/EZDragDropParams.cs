// Stand-in for the GUI add-on's EZDragDropParams (add-on not available here): passed along, never read.
public struct EZDragDropParams
{
}
