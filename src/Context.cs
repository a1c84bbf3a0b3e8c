/*
 * Component that holds one GameObject reference for other code to read.
 */
using UnityEngine;

public class Context : MonoBehaviour
{
    public GameObject Reference;
}
