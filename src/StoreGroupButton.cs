/*
 * A button for one shop group. Init sets its localized name, adds sale badges and may animate it
 * into place, and SetOnClickDelegate routes clicks to a container callback. BringIn and FadeOut
 * stagger each button's animation by its index in the container's groupButtons list, so Init with
 * that container must run first and the button must be in that list.
 */
using UnityEngine;
using System;

public class StoreGroupButton : MonoBehaviour
{
    public float height;
    public UIButton Button;
    public SpriteText NameLabel;

    private StoreGroupContainer _StoreGroupContainer;
    private ShopConfigGroup _shopConfigGroup;
    public ShopConfigGroup ShopConfigGroup { get { return _shopConfigGroup; } }

    void Awake()
    {

    }

    public void Init(ShopConfigGroup shopConfigGroup, StoreGroupContainer container, float animationDeltaY, bool allowSaleBadge)
    {
        _shopConfigGroup = shopConfigGroup;
        _StoreGroupContainer = container;
        NameLabel.Text = Zenmetor.Localization.Strings.GetString(shopConfigGroup.nameId);
        // One badge is created for each ready, on-sale CommonShopItem in the group, so several
        // on-sale items add several badges at the same spot.
        foreach (ShopConfigGroup.Reference refItem in shopConfigGroup.itemRefs)
        {
            CommonShopItem item = refItem.item as CommonShopItem;
            if (item != null)
            {
                if(item.readyToShow && item.IsOnSale() && allowSaleBadge)
                {
                    GameObject go = Util.CreateGameObject("ShopGroupSaleBadge");
					go.transform.parent = Button.transform;
					go.transform.localPosition = new Vector3(Button.width * 0.9f, - Button.height * 0.5f ,-2);
                }
            }
        }
        // The container passes the clicked button's y minus the selected button's y. A negative
        // value, i.e. a click from below, plays the slide-in, and 0 plays nothing.
        if (animationDeltaY < 0)
        {
            gameObject.AddComponent<UIAnimationAlpha>().Setup(0, 1, 0.0f, 0.4f, EZAnimation.EASING_TYPE.BackIn).RunAnimation();
            gameObject.AddComponent<UIAnimationScale>().Setup(1.1f, 1f, 0.0f, 0.6f, EZAnimation.EASING_TYPE.BackIn).RunAnimation();
            gameObject.AddComponent<UIAnimationMove>().Setup(0, animationDeltaY, 0.0f, 0.6f, EZAnimation.EASING_TYPE.BackIn).RunAnimation();
        }
    }
    
    public void SetOnClickDelegate(Action<StoreGroupButton> onClickDelegate)
    {
        GUIUtils.HookButton(Button, () => {
            if(gameObject.GetComponent<UIAnimation>())   //moving
                return;
            onClickDelegate(this);
        });
    }

    public void BringIn() {
        int numButtons = _StoreGroupContainer.groupButtons.Count;
        int myIndex = _StoreGroupContainer.groupButtons.IndexOf(this);
        float animDuration;
        float delay;
        // Buttons share a 0.3 s window: with 3 buttons the step is 0.1 s, so the delays are 0, 0.1
        // and 0.2 s by index.
        animDuration = 0.3f / (float)numButtons ;
        delay = animDuration * myIndex;
        gameObject.AddComponent<UIAnimationAlpha>().Setup(0, 1, delay, 0.3f, EZAnimation.EASING_TYPE.Linear).RunAnimation();
        gameObject.AddComponent<UIAnimationMove>().Setup( - Button.width * 0.5f, 0 , delay, 0.3f, EZAnimation.EASING_TYPE.Spring).RunAnimation();
    }

    public void FadeOut() {
        int numButtons = _StoreGroupContainer.groupButtons.Count;
        int myIndex = _StoreGroupContainer.groupButtons.IndexOf(this);
        float animDuration = 0.5f / (float)numButtons;
        // The order is reversed so the last button fades first: with 4 buttons the step is 0.125 s
        // and index 0 waits 0.375 s.
        float delay = animDuration * (float)(numButtons - 1 - myIndex); //since delay is calculated while executing Unfold
        gameObject.AddComponent<UIAnimationAlpha>().Setup(1, 0, delay, 0.5f, EZAnimation.EASING_TYPE.Linear).RunAnimation();
        gameObject.AddComponent<UIAnimationScale>().Setup(1, 2f, delay, 0.35f, EZAnimation.EASING_TYPE.ExponentialIn).RunAnimation();
        // The position is offset by half the button size before the move animation, which is given
        // the same offsets with the opposite sign.
        this.transform.localPosition -= new Vector3(Button.width * 0.5f, -Button.height * 0.5f, 0);
        gameObject.AddComponent<UIAnimationMove>().Setup(Button.width * 0.5f, -Button.height * 0.5f, delay, 0.35f, EZAnimation.EASING_TYPE.ExponentialIn).RunAnimation();
        // Destruction waits for the 0.5 s alpha fade after its delay.
        UnityEngine.Object.Destroy(gameObject, delay + 0.5f);
    }
}
