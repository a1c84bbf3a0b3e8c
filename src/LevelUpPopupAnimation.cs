/*
 * Keeps the character model at zero scale from Start. BringInEvelyn shows it and plays "lvlup1",
 * followed by a looping "lvlup2". ShowUI re-enables the popup UI hidden by LevelUpPopup.Start,
 * runs all of its UIAnimation components and sends ShowNextReward to reveal the first plate.
 */
using UnityEngine;
using System;

public class LevelUpPopupAnimation : MonoBehaviour {
    public GameObject Evelyn;
    public LevelUpPopup LevelUpPopup;

    private void Awake() {
    }

    private void Start() {
        Evelyn.transform.localScale = Vector3.zero;
    }

    private void BringInEvelyn() {
        Evelyn.transform.localScale = Vector3.one;

        Animation evelynAnim = Evelyn.GetComponent<Animation>();
        evelynAnim["lvlup2"].wrapMode = WrapMode.Loop;        
        evelynAnim.Play("lvlup1");
        evelynAnim.PlayQueued("lvlup2", QueueMode.CompleteOthers);
    }

    private void ShowUI() {
        LevelUpPopup.AllUI.SetActiveRecursively(true);
        Array.ForEach(LevelUpPopup.AllUI.GetComponentsInChildren<UIAnimation>(true), c => c.RunAnimation());
        LevelUpPopup.SendMessage("ShowNextReward");
    }
}
