/*
 * Follows one projectile with this camera during slow motion. Init disables the scene camera and
 * starts bullet time, and LateUpdate places this transform at the projectile's position, facing
 * along its velocity. OnDestroy re-enables the scene camera and stops bullet time.
 */
using UnityEngine;

public class BulletCamera : MonoBehaviour
{
	private Camera _camera;
	private int _projectileId;

	public void Init(int projectileId)
	{
		_projectileId = projectileId;
		_camera = GetComponent<Camera>();

		Scene.Camera.enabled = false;
        camera.fieldOfView = 50;

		Singleton.TimeControl.RunBulletTime(1.0f, 0.05f);
	}

	private void LateUpdate()
	{
		ProjectileManager.Projectile p = Scene.ProjectileManager.GetProjectileById(_projectileId);
		if (Scene.Camera.enabled || !p.enabled)
		{
			Destroy(this);
		}

		this.transform.position = p.pos;
		this.transform.rotation = Quaternion.LookRotation(p.vel.normalized);
	}

	private void OnDestroy()
	{
		if (Scene.Exists())
		{
			Scene.Camera.enabled = true;
			Scene.Camera.ResetOnEnableDamping();
		}

		Singleton.TimeControl.StopBulletTime();
	}
}
