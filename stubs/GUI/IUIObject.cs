// Stand-in for the GUI add-on's IUIObject (add-on not available here): a control that takes pointer input
// (shape as UILoopedScrollList implements it).
using UnityEngine;

public interface IUIObject
{
	GameObject gameObject { get; }
	Transform transform { get; }
	object Data { get; set; }
	bool controlIsEnabled { get; set; }
	bool DetargetOnDisable { get; set; }
	IUIContainer Container { get; set; }
	IUIObject GetControl(ref POINTER_INFO ptr);
	bool RequestContainership(IUIContainer cont);
	bool GotFocus();
	void OnInput(POINTER_INFO ptr);
	void SetInputDelegate(EZInputDelegate del);
	void AddInputDelegate(EZInputDelegate del);
	void RemoveInputDelegate(EZInputDelegate del);
	void SetValueChangedDelegate(EZValueChangedDelegate del);
	void AddValueChangedDelegate(EZValueChangedDelegate del);
	void RemoveValueChangedDelegate(EZValueChangedDelegate del);
}
