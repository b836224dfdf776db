/*
 * Measures the memory held by loaded textures, audio clips, meshes and materials, found with
 * Resources.FindObjectsOfTypeAll and sized with Profiler.GetRuntimeMemorySize, and shows a summary
 * plus per-asset lists. While auto-update is on, Update counts down a timer and rebuilds the
 * summary every two seconds. The list methods turn assets into Entry records, can sort them, and
 * rebuild a column of DebugUILine rows under _root, which Clear and AddItem track in _items.
 * Clicking a row whose asset is a Texture2D swaps the buttons panel for a preview panel.
 * HidePreview swaps them back and destroys the preview sprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class DebugUI : MonoBehaviour
{
  public DebugUILine _linePrefab;
  public Transform _root;
  public TextBoxProxy _infoText;
  public GameObject _mainPanel;
  public GameObject _buttonsPanel;
  public GameObject _previewPanel;
  public TextBoxProxy _preivewPanelText;
  public Image _previewPanelImage;

  private List<DebugUILine> _items = new List<DebugUILine>();

  private int _texturesSize;
  private int _audioClipsSize;

  private bool _visible;

  /// <summary>
  /// Seconds between automatic refreshes. _lastUpdateTime counts down from this value and starts at
  /// zero, so the first Update also refreshes.
  /// </summary>
  private float _updateInterval = 2.0f;
  private float _lastUpdateTime;

  private bool _autoUpdate = true;

  private void Awake()
  {
    UpdateInfo();
  }

  private void Update()
  {
    if (!_autoUpdate) return;

    _lastUpdateTime -= Time.deltaTime;
    if (_lastUpdateTime <= 0.0f)
    {
      _lastUpdateTime = _updateInterval;
      UpdateInfo();
    }
  }

  public void UpdateInfo()
  {
    // FindObjectsOfTypeAll also returns assets that are loaded but not placed in any scene, so the
    // counts cover every loaded object of each type.
    var textures = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Texture));
    var audios = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.AudioClip));
    var meshes = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Mesh));
    var materials = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Material));

    _texturesSize = 0;
    for (var i = 0; i < textures.Length; ++i)
    {
      var o = textures[i];
      _texturesSize += Profiler.GetRuntimeMemorySize(o);
    }

    _audioClipsSize = 0;
    for (var i = 0; i < audios.Length; ++i)
    {
      var o = audios[i];
      _audioClipsSize += Profiler.GetRuntimeMemorySize(o);
    }

    // The placeholders follow their indexes, not the argument order: {0} and {4} are the texture
    // count and size, {1} and {5} the audio count and size, and {2} and {3} the mesh and material
    // counts.
    var msg = string.Format(
      "<b>Audio</b>\n  audios: {1} / {5} \n\n<b>Graphics</b>\n  tex: {0} / {4} \n  meshes: {2}\n  materials: {3}\n",
      textures.Length, audios.Length, meshes.Length, materials.Length,
      GetSizeString(_texturesSize), GetSizeString(_audioClipsSize)
      );

    _infoText.text = msg;
  }

  public void ToggleAutoUpdate(bool val)
  {
    _autoUpdate = val;
  }

  public void Close()
  {
    Destroy(gameObject);
  }

  public void UnloadUnused()
  {
    Resources.UnloadUnusedAssets();
    GC.Collect();
  }

  public void UpdateTexturesList()
  {
    _texturesSize = FillList(Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Texture)), true);
    UpdateInfo();
  }

  public void UpdateAudioClipsList()
  {
    _audioClipsSize = FillList(Resources.FindObjectsOfTypeAll(typeof(UnityEngine.AudioClip)), true);
    UpdateInfo();
  }

  public void UpdateMeshesList()
  {
    FillList(Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Mesh)), false);
  }

  public void UpdateMaterialList()
  {
    FillList(Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Material)), false);
  }

  /// <summary>
  /// Builds one Entry per asset with its runtime size and sums the sizes. When doSort is set, it
  /// orders the entries largest first, so sizes 10, 30, 20 become 30, 20, 10. It then rebuilds the
  /// rows from scratch and returns the sum.
  /// </summary>
  public int FillList<T>(T[] items, bool doSort) where T : Object
  {
    var sum = 0;

    var list = new List<Entry>();

    for (var i = 0; i < items.Length; ++i)
    {
      var item = items[i];
      var entry = new Entry { _name = item.name, _size = Profiler.GetRuntimeMemorySize(item), _userData = item };
      list.Add(entry);
      sum += entry._size;
    }

    if (doSort)
      list.Sort((x, y) => { return y._size.CompareTo(x._size); });

    Clear();
    Fill(list, true);

    return sum;
  }

  public void Fill(List<Entry> items, bool showPreviewButton)
  {
    Clear();

    foreach (var item in items)
    {
      AddItem(string.Format("{0} / {1}", item._name, GetSizeString(item._size)), showPreviewButton, item._userData);
    }
  }

  public void Toggle()
  {
    _visible = !_visible;
    _mainPanel.SetActive(_visible);
  }

  /// <summary>
  /// Destroy takes effect at the end of the frame, but the list is emptied now so new rows start
  /// from an empty _items.
  /// </summary>
  private void Clear()
  {
    foreach (var i in _items)
    {
      Destroy(i.gameObject);
    }

    _items.Clear();
  }

  private void AddItem(string t, bool showButton, object userData)
  {
    var item = Instantiate(_linePrefab);
    item.gameObject.SetActive(true);
    // With worldPositionStays true, the row keeps its world position when it is reparented under
    // _root.
    item.transform.SetParent(_root, true);
    _items.Add(item);

    item.Fill(t, showButton, userData);

    if (showButton)
    {
      item.onClick += ShowPreview;
    }
  }

  private void ShowPreview(DebugUILine line)
  {
    if (_previewPanel != null && line._userData != null)
    {
      // Only Texture2D assets can be previewed. Other textures and other asset types leave both
      // panels as they are.
      if (line._userData is Texture2D)
      {
        _buttonsPanel.SetActive(false);
        _previewPanel.SetActive(true);
        var tex = line._userData as Texture2D;
        // The new sprite spans the whole texture, with a centred pivot and 100 pixels per unit.
        // HidePreview destroys it.
        _previewPanelImage.sprite = Sprite.Create(tex,
          new Rect(0, 0, tex.width, tex.height),
          new Vector2(0.5f, 0.5f),
          100f);
        _preivewPanelText.text = line._text.text;
      }
    }
  }

  public void HidePreview()
  {
    if (_previewPanelImage.sprite != null)
    {
      Destroy(_previewPanelImage.sprite);
      _previewPanelImage.sprite = null;
    }

    _buttonsPanel.SetActive(true);
    _previewPanel.SetActive(false);
  }

  /// <summary>
  /// Picks the largest binary unit the value reaches and rounds to two decimals: 1536 gives "1.5
  /// KB", 500 stays "500 B", and 3145728 gives "3 MB".
  /// </summary>
  private string GetSizeString(long length)
  {
    long B = 0, KB = 1024, MB = KB * 1024, GB = MB * 1024, TB = GB * 1024;
    double size = length;
    string suffix = nameof(B);

    if (length >= TB)
    {
      size = Math.Round(length / (double)TB, 2);
      suffix = nameof(TB);
    }
    else if (length >= GB)
    {
      size = Math.Round(length / (double)GB, 2);
      suffix = nameof(GB);
    }
    else if (length >= MB)
    {
      size = Math.Round(length / (double)MB, 2);
      suffix = nameof(MB);
    }
    else if (length >= KB)
    {
      size = Math.Round(length / (double)KB, 2);
      suffix = nameof(KB);
    }

    return string.Format("{0} {1}", size, suffix);
  }

  public class Entry
  {
    public string _name;
    public int _size;
    public object _userData;
  }
}
