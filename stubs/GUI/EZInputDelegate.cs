// Stand-in for the GUI add-on's EZInputDelegate (add-on not available here).
public delegate void EZInputDelegate(ref POINTER_INFO ptr);
