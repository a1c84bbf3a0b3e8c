/*
 * Instantiates ButtonBackPrefab under this object when it wakes, then finds the child named
 * BackButton and hooks its UIButton so that taps call OnBackTapped.
 */
using UnityEngine;
 
public class Back : MonoBehaviour
{  
    public GameObject ButtonBackPrefab;
    public GameObject FromScreen = null;
    public System.Type ToScreenType = null;

    void Awake()
    {
        GameObject button = Instantiate(ButtonBackPrefab) as GameObject;
        button.transform.parent = transform;
        UIButton buttonBack = Util.FindTransform(transform, "BackButton").GetComponent<UIButton>();
        GUIUtils.HookButton(buttonBack, OnBackTapped);
    }

    public void OnBackTapped() { 
    }
}
