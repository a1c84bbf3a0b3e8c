/*
 * Shows a title and scrollable text. SetText replaces the list content with one container holding
 * the shared ContentText, and Close returns to the pause window.
 */
using UnityEngine;

public class TextWindow : UIWindow
{
	public UIButton CloseButton;
	public UIExpandSprite Back;
	public SpriteText TitleText;
	public SpriteText ContentText;
	public UIScrollList List;

	public TextWindow()
	{
	}

	protected override void Start() {
		base.Start();
		GUIUtils.HookButton(CloseButton, () => {
			Close();
			Singleton.UI.ShowPauseWindow();
		});
	}

	public void SetText(string title, string text) {
		TitleText.Text = title;
		List.ClearList(false);

		var container = new GameObject("Container").AddComponent<UIListItemContainer>();
		// Wraps the text to the list's visible width before the text is set and the container is
		// scanned.
		ContentText.maxWidth = List.viewableArea.x;
		ContentText.transform.parent = container.transform;
		ContentText.transform.localPosition = new Vector3(0, 0, -2f);
		ContentText.Text = text;
		container.ScanChildren();

		List.AddItem(container);
	}
}
