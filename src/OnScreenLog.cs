// Missing game class: the on-screen log component; Singleton only declares a field of this type.
using UnityEngine;

public class OnScreenLog : MonoBehaviour
{
}
