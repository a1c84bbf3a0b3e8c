/// <summary>
/// A MiniScript timed on real time, so it runs on while the game is paused.
/// </summary>
public class RTMiniScript : MiniScript
{
	protected override CountdownTimer CreateTimer(float time)
	{
		return new RTCountdownTimer(time);
	}
}
