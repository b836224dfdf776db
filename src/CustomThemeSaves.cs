/*
 * Keeps a per-theme save object stored as JSON in the persisted customThemeSaves map, keyed by the
 * theme config id. Init creates a default object and registers for the data-loaded callback, and
 * the callback replaces that object with the stored value when one exists. Flush writes the object
 * back under the same key, so it needs the callback to have set _pd first.
 */
using System.Collections.Generic;

/* Example of usage
 * 
 * public class MyThemeSaveData { int blusBonusProgress; ... }
 * public MyThemeSaveData save { get { return customThemeSaves.save; } }
 * public CustomThemeSaves<MyThemeSaveData> customThemeSaves;
 * save.blusBonusProgress++;
 * customThemeSaves.Flush();
 */

public class CustomThemeSaves<TSavesData> : CustomMechanics where TSavesData : new()
{
    public TSavesData _save { get; private set; }
    private PersistedData _pd; // could be with an interface to make it a generic saving
    protected override void Init()
    {
        _save = new TSavesData();
        DataPersister.instance.AddOnDataLoadedCallback(OnPersistedDataLoaded);
    }

    public override void Unload()
    {
        DataPersister.instance.RemoveOnDataLoadedCallback(OnPersistedDataLoaded);
    }

    private void OnPersistedDataLoaded(PersistedData persistedData)
    {
        _pd = persistedData;
        if (_pd.customThemeSaves == null)
        {
            // Creates the map on first use, so that Flush can always add to it.
            _pd.customThemeSaves = new Dictionary<string, string>();
        }
        string id = _model._themeConfig._id;
        if (_pd.customThemeSaves.ContainsKey(id))
        {
            string json = _pd.customThemeSaves[id];
            _save = HelperMethods.ParseJson<TSavesData>(json);
        }
        // Falls back to a fresh object when parsing yields null.
        if (_save == null)
        {
            _save = new TSavesData();
        }
    }

    public void Flush()
    {
        string id = _model._themeConfig._id;
        if (_pd.customThemeSaves.ContainsKey(id))
        {
            _pd.customThemeSaves[id] = HelperMethods.WriteJson(_save);
        }
        else
        {
            _pd.customThemeSaves.Add(id, HelperMethods.WriteJson(_save));
        }
    }
}
