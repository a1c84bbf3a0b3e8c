using UnityEngine;

/// <summary>
/// Keeps the button on its object from taking input while blocked; removing it unblocks.
/// </summary>
public class UIButtonBlocker : MonoBehaviour
{
	private bool _blocked;

	public void SetBlock(bool block)
	{
		_blocked = block;
		GetComponent<UIButton>().controlIsEnabled = !block;
	}

	public void Unblock()
	{
		SetBlock(false);
		Destroy(this);
	}

	private void OnDestroy()
	{
		if (_blocked)
		{
			UIButton button = GetComponent<UIButton>();
			if (button != null)
				button.controlIsEnabled = true;
		}
	}
}
