using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A small tooltip that shows a text for a few seconds and removes itself. Tooltips are made
/// from the footprint's tooltip prefab; a new one with the same id replaces the old.
/// </summary>
public class SmallTooltipBox : MonoBehaviour
{
    static readonly Dictionary<string, SmallTooltipBox> _shown = new Dictionary<string, SmallTooltipBox>();

    public TextBoxProxy _txt;
    public float _showTime = 3f;

    string _id;

    /// <summary>
    /// Shows text in a new tooltip; onCreated gets its object to place it.
    /// </summary>
    public static void SetupAndShow(string id, string text, Action<GameObject> onCreated)
    {
        SmallTooltipBox existing;
        if (_shown.TryGetValue(id, out existing) && existing != null)
        {
            Destroy(existing.gameObject);
        }
        _shown.Remove(id);

        string resource = GameSettings.instance != null ? GameSettings.instance._footprint.tooltip : null;
        GameObject prefab = string.IsNullOrEmpty(resource) ? null : Resources.Load<GameObject>(resource);
        if (prefab == null)
        {
            FC.Debug.LogError("SmallTooltipBox.SetupAndShow: no tooltip prefab for " + id);
            return;
        }

        GameObject go = Instantiate(prefab);
        SmallTooltipBox box = go.GetComponent<SmallTooltipBox>();
        if (box == null)
        {
            box = go.AddComponent<SmallTooltipBox>();
        }
        box._id = id;
        if (box._txt != null)
        {
            box._txt.text = text;
        }
        _shown[id] = box;
        if (onCreated != null)
        {
            onCreated(go);
        }
    }

    void Start()
    {
        if (_showTime > 0f)
        {
            Destroy(gameObject, _showTime);
        }
    }

    void OnDestroy()
    {
        SmallTooltipBox current;
        if (_id != null && _shown.TryGetValue(_id, out current) && current == this)
        {
            _shown.Remove(_id);
        }
    }
}
