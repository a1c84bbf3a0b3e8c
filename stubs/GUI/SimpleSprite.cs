// Stand-in for the GUI add-on's SimpleSprite (add-on not available here): a single-frame sprite; only SpriteRoot state is used.
public class SimpleSprite : SpriteRoot
{
}
