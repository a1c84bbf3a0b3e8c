/*
 * Routes pointer input from a map button: drags go to the enclosing MapScroller, so the map can
 * still be panned over buttons, and taps select the mission of the enclosing MapLocation.
 */
using UnityEngine;

public class MapButton : MonoBehaviour
{
    private UIButton button;

    private void Awake()
    {
        button = GetComponent<UIButton>();
        if (button)
        {
            // If the object has no UIButton, no input is hooked and the component does nothing.
            button.AddInputDelegate(OnInput);
        }
    }

    public void OnInput(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.DRAG:
                MapScroller mapScroller = Util.FindComponentInParents<MapScroller>(gameObject);
                if (mapScroller)
                {
                    mapScroller.OnInput(ref ptr);
                }
                break;
            case POINTER_INFO.INPUT_EVENT.TAP:
                MapLocation mapLocation = Util.FindComponentInParents<MapLocation>(gameObject);
                if (mapLocation)
                {
                    mapLocation.SelectMission();
                }
                break;
        }
    }
}
