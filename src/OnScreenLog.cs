using UnityEngine;

/// <summary>
/// The on-screen log.
/// </summary>
public class OnScreenLog : MonoBehaviour
{
}
