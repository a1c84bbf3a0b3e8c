/*
 * Component holding only a private panel field, with no behaviour.
 */
using UnityEngine;

public class UITransitionAutoStarter : MonoBehaviour {
    private UIPanel _panel = null;
}
