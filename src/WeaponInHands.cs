/*
 * On awake, instantiates WeaponPrefab and moves its "weapon1", "magazine1", "weapon2" and
 * "magazine2" children onto the same-named children of this object, so they follow those bones.
 * With no prefab nothing happens; a part whose bone is absent stays in the instance.
 */
using UnityEngine;

public class WeaponInHands : MonoBehaviour
{
    public GameObject WeaponPrefab;

    void Awake()
    {
        if (!WeaponPrefab)
            return;
        
        var instance = Instantiate(WeaponPrefab) as GameObject;

        var weapon = Util.FindChildInHierarchy(instance, "weapon1");
        var magazine = Util.FindChildInHierarchy(instance, "magazine1");
        var bone1 = Util.FindChildInHierarchy(gameObject, "weapon1");
        if (bone1)
        {
            // World position and rotation are copied before parenting, so the part sits exactly on
            // the bone with no offset.
            weapon.transform.position = bone1.transform.position;
            weapon.transform.eulerAngles = bone1.transform.eulerAngles;
            weapon.transform.parent = bone1.transform;
        }
        // The bone variable is reused for each lookup, so every part is matched by its own name.
        bone1 = Util.FindChildInHierarchy(gameObject, "magazine1");
        if (bone1)
        {
            magazine.transform.position = bone1.transform.position;
            magazine.transform.eulerAngles = bone1.transform.eulerAngles;
            magazine.transform.parent = bone1.transform;
        }

        weapon = Util.FindChildInHierarchy(instance, "weapon2");
        magazine = Util.FindChildInHierarchy(instance, "magazine2");
        var bone2 = Util.FindChildInHierarchy(gameObject, "weapon2");
        if (bone2)
        {
            weapon.transform.position = bone2.transform.position;
            weapon.transform.eulerAngles = bone2.transform.eulerAngles;
            weapon.transform.parent = bone2.transform;
        }
        bone2 = Util.FindChildInHierarchy(gameObject, "magazine2");
        if (bone2)
        {
            magazine.transform.position = bone2.transform.position;
            magazine.transform.eulerAngles = bone2.transform.eulerAngles;
            magazine.transform.parent = bone2.transform;
        }
    }

    void Update()
    {
    }
}
