/*
 * Listens to all pointer input through UIManager and, on the first press or tap, finishes every
 * UIAnimation under this object, then removes itself.
 */
using UnityEngine;
 
public class UIAnimationSkipper : MonoBehaviour
{
    void Start()
    {  
        UIManager.instance.AddMouseTouchPtrListener(AllInputDelegate);
    }
    
    void OnTap () {
    }
    
    public void AllInputDelegate(POINTER_INFO info)
    {
        if(info.evt == POINTER_INFO.INPUT_EVENT.PRESS || info.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            SkipAnimations();
        }
    }
    
    void SkipAnimations()
    {
        // Passing true includes inactive children, so their animations also jump to their end
        // state.
        UIAnimation[] anims = GetComponentsInChildren<UIAnimation>(true);
        foreach(UIAnimation anim in anims)
        {
            anim.Finish();
        }
        
        // Destroying the component triggers OnDestroy, which unhooks the listener so later taps do
        // nothing.
        Destroy(this);
    }
    
    void OnDestroy()
    {
        // The listener is only removed while the manager still exists.
        if(UIManager.Exists()) {
            UIManager.instance.RemoveMouseTouchPtrListener(AllInputDelegate);
        }
    }
}
