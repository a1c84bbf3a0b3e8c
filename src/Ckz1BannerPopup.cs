/*
 * A banner popup with a picture, a close button and a download button; pressing download closes
 * the popup and opens a store page through Application.OpenURL.
 */
using UnityEngine;
using Zenmetor.Localization;

public class Ckz1BannerPopup : UIWindow
{
    public UIButton CloseButton;

    public SpriteText EnjoyedPlayingLabel;
    public SpriteText Ckz2Label;
    public SpriteText DownloadLabel;

    public UISingleSprite Picture;
    public Texture2D PictureTexture;

    public UIPressableButton DownloadButton;

    protected override void Awake()
    {
        base.Awake();

        Picture.SetTexture(PictureTexture);

        GUIUtils.HookButton(CloseButton, Close);
    }

    protected override void Start()
    {
        base.Start();

        CloseButton.GetComponent<UIAlign>().UpdateAlignment();

        DownloadButton.Text = Strings.GetString("DOWNLOAD");

        GUIUtils.HookButton(DownloadButton, Download);
    }

    void Download()
    {
        Close();
        Application.OpenURL("market://details?id=com.example.zombsniper");
    }
}
