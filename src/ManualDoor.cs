// Missing game class: a door opened and closed only by explicit commands (OpenDoor action,
// CutSceneCommandOpenDoor), never on its own.
public class ManualDoor : Door
{
}
