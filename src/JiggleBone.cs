/*
 * Each late update copies syncWith's rotation here and pushes its rigidbody against its parent's
 * movement since last frame, times 30.
 */
using UnityEngine;

public class JiggleBone : MonoBehaviour {

    public Transform syncWith;
    private Vector3 parentPosLastFrame = Vector3.zero;

    void LateUpdate() {
        transform.rotation = syncWith.rotation;
        syncWith.rigidbody.AddForce((parentPosLastFrame - syncWith.transform.parent.position) * 30);
        parentPosLastFrame = syncWith.transform.parent.position;
    }
}
