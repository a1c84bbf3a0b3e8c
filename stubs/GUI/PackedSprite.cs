// Stand-in for the GUI add-on's PackedSprite (add-on not available here): a sprite cut from an atlas; only SpriteRoot state is used.
public class PackedSprite : SpriteRoot
{
}
