// Stand-in for the MobileBloom camera image effect (no rendering here): a component that is switched on and off.
using UnityEngine;

public class MobileBloom : MonoBehaviour
{
}
