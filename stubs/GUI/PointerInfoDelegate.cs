// Stand-in for the GUI add-on's PointerInfoDelegate (add-on not available here): a UIManager pointer listener.
public delegate void PointerInfoDelegate(POINTER_INFO ptr);
