/*
 * When a character first enters the trigger, this plays the elevator animation backwards, then
 * carries the elevator, this loader and that character into the "GasStation2" scene and sets them
 * up at its arrival point. OnTriggerEnter records the character and starts LoadPart. LoadPart
 * waits three seconds, reparents everything under the elevator, which is kept across loads, and
 * loads the scene asynchronously. It then removes the other Player objects and plays the animation
 * forwards.
 */
using System.Collections;
using UnityEngine;

public class PartLoader : MonoBehaviour
{
    private CountdownTimer timer;
    public GameObject Elevator;
    private GameObject movingCharacter;

    private IEnumerator LoadPart()
    {
        yield return new WaitForSeconds(3.0f);
        Elevator.transform.parent = null; // разлочить объект
        transform.parent = Elevator.transform;
        movingCharacter.transform.parent = Elevator.transform;
        
        DontDestroyOnLoad(Elevator);
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        yield return Application.LoadLevelAsync("GasStation2");
        Debug.Log("part loaded");
        // Destroy is deferred to the end of the frame, so the steps below still run.
        Destroy(this);

        foreach (var character in FindObjectsOfType(typeof(Player)) as Player[])
            if (character.gameObject != movingCharacter)
                DestroyImmediate(character.gameObject);

        Elevator.animation["Take 001"].speed = 0.5f;
        Elevator.animation.Play("Take 001");
        Elevator.transform.position = Util.Find("/ElevatorArrivesHere").transform.position;
        Elevator.transform.rotation = Util.Find("/ElevatorArrivesHere").transform.rotation;
        DestroyImmediate(Util.Find("WeightPan"));
        DestroyImmediate(Util.Find("WeightPan"));
        movingCharacter.transform.parent = null;
        movingCharacter.transform.Rotate(0f, 180f, 0f);

        Scene.Camera.LookAt(movingCharacter.transform);
    }

    void OnTriggerEnter(Collider collider)
    {
        var character = collider.gameObject.GetComponent<Character>();
        if (!character)
            return;
        if (movingCharacter)
            return;
        movingCharacter = character.gameObject;

        // When the clip sits at time zero it is moved to its end, so the reverse playback starts
        // from there.
        if (Elevator.animation["Take 001"].time == 0.0f)
            Elevator.animation["Take 001"].time = Elevator.animation["Take 001"].length;

        Elevator.animation["Take 001"].speed = -0.5f;
        Elevator.animation.Play("Take 001");

        StartCoroutine(LoadPart());
    }
}
