/*
 * After its first collision, the projectile counts Lifetime down each physics step, then
 * deactivates and destroys itself.
 */
using UnityEngine;

public class SimpleProjectile : AbstractProjectile
{
    public float Lifetime = 1.0f;

    protected override void FixedUpdate()
    {
        if (NumCollisions > 0)
        {
            Lifetime -= Time.fixedDeltaTime;

            if (Lifetime <= 0.0f)
            {
                Active = false;
                Destroy(gameObject);
            }
        }

        base.FixedUpdate();
    }
}
