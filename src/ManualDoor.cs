/// <summary>
/// A door opened and closed only by commands (the OpenDoor action, CutSceneCommandOpenDoor).
/// </summary>
public class ManualDoor : Door
{
}
