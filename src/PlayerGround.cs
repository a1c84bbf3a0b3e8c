/*
 * Ground trigger that forwards contacts from either assigned foot collider to the owning Player as
 * footsteps, once that owner exists.
 */
using UnityEngine;

public class PlayerGround : MonoBehaviour
{
  public Collider LeftFoot;
  public Collider RightFoot;
  private Player _owner;
  private void Start()
  {
    _owner = Util.FindComponentInParents<Player>(gameObject);
  }

  void OnTriggerEnter(Collider collider)
  {
    // owner may be destroyed by kick
    if (_owner)
    {
      if (collider == LeftFoot || collider == RightFoot)
      {
        _owner.OnFootstep(collider);
      }
    }
  }
}
