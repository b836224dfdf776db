using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Debug save manager: keeps copies of the save files in numbered slots on this device, lists
/// them (one SaveGameNode each), and loads a slot back, resetting the game onto it.
/// </summary>
public class SaveGameWindow : MonoBehaviour
{
    const string SLOTS_FOLDER = "save_slots";
    const string INFO_FILE = "info.json";
    const int NUM_SLOTS = 5;

    public static SaveGameWindow instance;

    public SaveGameNode _nodePrefab;
    public Transform _nodeRoot;

    readonly List<SaveGameNode> _nodes = new List<SaveGameNode>();

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        Refresh();
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Puts a slot's save files in place and resets the game onto them.
    /// </summary>
    public void LoadGame(int slot)
    {
        string path = GetSlotPath(slot);
        if (!DataPersister.instance.CopySaves(path, true))
        {
            FC.Debug.LogError("SaveGameWindow: slot " + slot + " holds no save");
            return;
        }
        FC.Debug.Log("SaveGameWindow: loading slot " + slot);
        UiManager.instance.ResetData(false, () => DataPersister.instance.Start());
        Close();
    }

    public void Close()
    {
        Destroy(gameObject);
    }

    void Refresh()
    {
        for (int i = 0; i < _nodes.Count; i++)
        {
            if (_nodes[i] != null)
            {
                Destroy(_nodes[i].gameObject);
            }
        }
        _nodes.Clear();
        if (_nodePrefab == null)
        {
            return;
        }
        for (int slot = 0; slot < NUM_SLOTS; slot++)
        {
            string infoPath = Path.Combine(GetSlotPath(slot), INFO_FILE);
            if (!File.Exists(infoPath))
            {
                continue;
            }
            SaveGameNode.SaveData info = HelperMethods.ParseJson<SaveGameNode.SaveData>(File.ReadAllText(infoPath));
            if (info == null)
            {
                continue;
            }
            SaveGameNode node = Instantiate(_nodePrefab, _nodeRoot != null ? _nodeRoot : transform, false);
            node.gameObject.SetActive(true);
            node.Init(info);
            _nodes.Add(node);
        }
    }

    static string GetSlotPath(int slot)
    {
        return Path.Combine(Path.Combine(Application.persistentDataPath, SLOTS_FOLDER), "slot_" + slot);
    }
}
