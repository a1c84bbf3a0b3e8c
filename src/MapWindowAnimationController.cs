/*
 * While visible, waits until the store is closed, then tells the map's CommonGUI to roll up goals
 * and resumes animations on every map location. It then polls once per second and closes itself
 * once no location has UIAnimation components left.
 */
using UnityEngine;

public class MapWindowAnimationController : UIWindow {
    private bool _isRunning;

    protected override void Activate() {
        base.Activate();
    }

    private void Update() {
        if (!Hidden) {
            // Nothing starts while the store is open; _isRunning makes the start branch run once
            // per instance.
            bool visible = StoreScreen.ShopIsOpen == false;
            if (visible && !_isRunning) {
                Debug.Log("Animate MapWindow...");
                _isRunning = true;
                var comp = Singleton.UI.MapWindow.GetComponentInChildren<CommonGUI>();
                if (comp) {
                    comp.SendMessage("RollupAllGoals");
                }
                MapWindow window = Singleton.UI.MapWindow;
                MapLocation[] locations = window.GetComponentsInChildren<MapLocation>();
                foreach (MapLocation location in locations) {
                    GUIUtils.ResumeAllAnimations(location.gameObject);
                }
                // MapLocation.AnimIndex is reset to 0 each time the animations are resumed.
                MapLocation.AnimIndex = 0;
            } else if (visible && _isRunning) {
                // Polling is throttled through Util.DoRarely with the "ANIM_CHECK" key and 1f.
                if (Util.DoRarely(this, "ANIM_CHECK", 1f)) {
                    bool found = false;
                    MapWindow window = Singleton.UI.MapWindow;
                    MapLocation[] locations = window.GetComponentsInChildren<MapLocation>();
                    foreach (MapLocation location in locations) {
                        if (location.GetComponentsInChildren<UIAnimation>().Length > 0) {
                            found = true;
                            break;
                        }
                    }
                    if (!found) {
                        Close();
                        Debug.Log("MapWindow animation completed...");
                    }
                }
            }
        }
    }
}
