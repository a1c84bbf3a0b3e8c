// Stand-in for the GUI add-on's IUIContainer (add-on not available here): only named as a type.
public interface IUIContainer
{
}
