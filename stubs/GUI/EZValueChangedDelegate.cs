// Stand-in for the GUI add-on's EZValueChangedDelegate (add-on not available here).
public delegate void EZValueChangedDelegate(IUIObject obj);
