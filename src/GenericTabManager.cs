/*
 * Switches tab pages: selecting an index shows that tab's root and active sprite and hides every
 * other tab, and Awake applies _defaultTab. An index outside the array leaves every tab inactive.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenericTabManager : MonoBehaviour {
    [System.Serializable]
    public class Tab
    {
        public Image     _buttonImage;
        public Sprite    _active;
        public Sprite    _inactive;
        public GameObject _tabRoot;

        public void SetActive(bool active)
        {
            _buttonImage.sprite = active ? _active : _inactive;
            _tabRoot.SetActive(active);
        }
    }

    public Tab[] _tabs;
    public int _defaultTab;

    void Awake()
    {
        SelectTab(_defaultTab);
    }

    public void SelectTab(int index)
    {
        for (int i=0; i<_tabs.Length; ++i)
        {
            _tabs[i].SetActive(i == index);
        }
    }
}
