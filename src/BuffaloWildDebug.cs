/*
 * This shows CustomBuffaloWilds' static debug text in a panel placed under the lobby top bar. The
 * text is refreshed at each spin start, and the panel's root is hidden when the text is empty.
 * Subscriptions are made in Awake, and on UI unload they are removed and the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuffaloWildDebug : MonoBehaviour
{
    public GameObject _root;
    public TextBoxProxy _text;

    private void Awake()
    {
        gameObject.SetActive(false);

        SlotMachine.instance.OnSpinStart += OnSpinStart;
        SlotMachine.instance.OnUnloadUi += OnUnloadUi;
    }

    private void Start()
    {
        transform.SetParent(LobbyTopBar.instance.transform);
        // The anchored position applies after reparenting, so it is relative to the top bar.
        GetComponent<RectTransform>().anchoredPosition = new Vector2(-6, -60);
    }

    void OnUnloadUi(UiManagerSlotMachine uiManagerSlotMachine)
    {
        SlotMachine.instance.OnSpinStart -= OnSpinStart;
        SlotMachine.instance.OnUnloadUi -= OnUnloadUi;

        Object.Destroy(gameObject);
    }

    void OnSpinStart()
    {
        if (string.IsNullOrEmpty(CustomBuffaloWilds._debugText))
        {
            _root.SetActive(false);
            _text.text = string.Empty;
        }
        else
        {
            _root.SetActive(true);
            _text.text = CustomBuffaloWilds._debugText;
        }
    }
}
