/*
 * Carries player state from one part of a mission to the next. NewMission resets to sentinels
 * (health -1, weapon null, first part true). EndPart is called by Loader.LoadLevel before leaving
 * a scene. It copies player health and weapon name when leaving a game scene that has a player,
 * and survivor health whenever a survivor exists.
 */
using UnityEngine;

public class MetaMission : MonoBehaviourAndLog
{
    private void Awake()
    {
        LogTo("Game.MetaMission");
        NewMission((Mission.Type) (-1));
    }

    public bool isFirstPart { get; set; }
    public Mission.Type missionType { get; set; }
    public float playerHealth { get; set; }
    public string playerWeapon { get; set; }
    public float survivorHealth { get; set; }

    public void NewMission(Mission.Type missionType_)
    {
        isFirstPart = true;
        missionType = missionType_;
        playerHealth = -1;
        playerWeapon = null;
        survivorHealth = -1;
    }

    public void EndPart()
    {
        isFirstPart = false;

        if (Loader.IsGameScene() && Scene.Player)
        {
            playerHealth = Scene.Player.Health;
            playerWeapon = Scene.Player.Inventory.Weapon.name;
        }

        Survivor survivor = Util.FindObjectOfType<Survivor>();
        if (survivor)
        {
            survivorHealth = survivor.Health;
        }
    }
}
