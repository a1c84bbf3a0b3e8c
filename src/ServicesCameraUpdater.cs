/*
 * On Start, copies the serialized near plane, clear flags and background colour onto this
 * GameObject's Camera, if it has one, then removes itself so this happens once.
 */
using UnityEngine;

public class ServicesCameraUpdater : MonoBehaviour 
{
    [SerializeField]
    private float near;

    [SerializeField]
    private CameraClearFlags clearFlags;

    [SerializeField]
    private Color backgroundColor;

    private void Start()
    {
        Camera currCamera = GetComponent<Camera>();

        if (currCamera != null)
        {
            currCamera.near = near;
            currCamera.clearFlags = clearFlags;
            currCamera.backgroundColor = backgroundColor;
        }

	    Destroy(this);
    }
}
