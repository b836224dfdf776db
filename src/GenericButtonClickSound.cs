/*
 * Plays the shared UI button sound when the Button on this object is clicked while interactable.
 * Objects without a Button are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenericButtonClickSound : MonoBehaviour {
    private Button _button;

    private void Start() {
        _button = GetComponent<Button>();
        if (_button != null) {
            _button.onClick.AddListener(OnClick);
        }
    }

    private void OnClick() {
        if (_button.interactable && UiManager.instance != null) {
            UiManager.instance.PlayButtonSound();
        }
    }
}
