/*
 * Cut-scene command in which the survivor at SurvivorIndex pushes Box to this command's transform.
 * Begin hides the survivor's weapon, queues a start clip then a looping push clip, and notifies
 * the box. Next first turns the survivor during the start clip, then slides it in a straight line
 * while keeping the box ahead of the weapon mount. End stops the loop, shows the weapon and
 * destroys the box's child effects.
 */
using System.Linq;
using UnityEngine;

public class CutSceneCommandPushBox : CutSceneCommand
{
    private const string start = "box_move1";
    private const string loop = "box_move2";

	public int SurvivorIndex;

    public GameObject Box;

    private const float speed = 0.5f;

    private Character m_Character;
    private HumanWeapon m_Weapon;
    private GameObject m_Mount;

    /// <summary>
    /// False during the start clip, true once the straight push has begun.
    /// </summary>
    private bool moving;

    private float m_InitialTime;
    private Vector3 m_InitialDelta;
    private Vector3 m_InitialPosition;
    private Quaternion m_InitialRotation;
    private float m_InvTime;

    public override void Begin()
    {
		Survivor[] survivors = Scene.Survivors.ToArray();

		// As with the move commands, a missing survivor leaves the command with nothing to do.
		m_Character = (SurvivorIndex < survivors.Length) ? survivors[SurvivorIndex] : null;

        if (m_Character == null)
            return;

        m_Character.Speed = 0;
        m_InitialRotation = m_Character.transform.rotation;

        m_Weapon = m_Character.GetComponent<HumanWeapon>();

        if (m_Weapon != null)
            m_Weapon.ShowWeapon(false);

        m_Mount = Util.FindChildInHierarchy(m_Character, "weapon1");

        // A high layer gives the push clips priority over animations on lower layers.
        m_Character.animation[start].layer = 100;
        m_Character.animation[start].wrapMode = WrapMode.Once;

        m_Character.animation[loop].layer = 100;
        m_Character.animation[loop].wrapMode = WrapMode.Loop;

        m_Character.animation.CrossFade(start);
        // The loop clip starts only after the single-play start clip ends.
        m_Character.animation.CrossFadeQueued(loop);

        Box.BroadcastMessage("OnActivate", SendMessageOptions.DontRequireReceiver);
    }

    public override void End()
    {
        if (m_Character != null)
            m_Character.animation.Stop(loop);

        if (m_Weapon != null)
            m_Weapon.ShowWeapon(true);

        Box.GetComponentsInChildren<Effect>().ToList().ForEach(e => Destroy(e.gameObject)); // there better not be any bones attached to these

        base.End();
    }

    public override bool Next()
	{
        if (m_Character == null)
            return false;

        // The first call after the start clip ends records the start point and switches to moving;
        // it still returns true.
        if (!moving && !m_Character.animation.IsPlaying(start))
        {
            moving = true;

            m_InitialTime = TimeControl.RealTime;
            m_InitialDelta = GetDelta();
            m_InitialPosition = m_Character.transform.position;
            m_InitialRotation = m_Character.transform.rotation;

            // At speed 0.5 and 2 units away this is 0.25, so the lerp reaches the target after 4
            // seconds.
            m_InvTime = speed / m_InitialDelta.magnitude;

            return true;
        }
        else if (moving)
        {
            float delta = TimeControl.RealTime - m_InitialTime;

            m_Character.transform.position = Vector3.Lerp(m_InitialPosition, transform.position, delta * m_InvTime);
            m_Character.transform.rotation = transform.rotation;

            // Projects the mount onto the character's forward axis, so the box sits straight ahead
            // at the mount's distance.
            Vector3 pos = m_Character.transform.position + m_Character.transform.forward * Vector3.Dot(m_Mount.transform.position - m_Character.transform.position, m_Character.transform.forward);

            Box.transform.position = new Vector3(pos.x, Box.transform.position.y, pos.z);
            Box.transform.rotation = Quaternion.Euler(Box.transform.eulerAngles.x, m_Character.transform.eulerAngles.y, Box.transform.eulerAngles.z);

            return Vector3.Dot(m_InitialDelta, GetDelta()) >= 0.01f;
        } 
        else
        {
            // During the start clip the turn follows the clip's normalized time.
            m_Character.transform.rotation = Quaternion.Slerp(m_InitialRotation, transform.rotation, m_Character.animation[start].normalizedTime);

            return true;
        }
	}

    private Vector3 GetDelta()
    {
        return Util.ZeroY(transform.position - m_Character.transform.position);
    }
}
