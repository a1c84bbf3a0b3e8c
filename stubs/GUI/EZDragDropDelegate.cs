// Stand-in for the GUI add-on's EZDragDropDelegate (add-on not available here).
public delegate void EZDragDropDelegate(EZDragDropParams parms);
