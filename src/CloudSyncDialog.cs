using System;

/// <summary>
/// Asks which save to keep when the cloud has a different one: panel 0 describes the save on
/// this device, panel 1 the one from the cloud. The choice goes to the callback with the cloud
/// save's details (p1 set when the cloud save was picked).
/// </summary>
public class CloudSyncDialog : WindowV2
{
    public class CloudSyncData
    {
        public bool p1;
        public string newSaveJson;
        public string newSaveGuid;
        public int newSaveRid;
        public int newSaveVersion;
    }

    public static CloudSyncDialog instance;

    public TextBoxProxy _body1;
    public TextBoxProxy _body2;

    Action<CloudSyncData> _callback;
    CloudSyncData _data;
    bool _chosen;

    protected override void OnBeforeShow()
    {
        instance = this;
    }

    public void SetData(string bodyText1, string bodyText2, Action<CloudSyncData> callback, string newSaveJson, string newSaveGuid, int newSaveRid, int newSaveVersion)
    {
        instance = this;
        if (_body1 != null)
        {
            _body1.text = bodyText1;
        }
        if (_body2 != null)
        {
            _body2.text = bodyText2;
        }
        _callback = callback;
        _data = new CloudSyncData
        {
            newSaveJson = newSaveJson,
            newSaveGuid = newSaveGuid,
            newSaveRid = newSaveRid,
            newSaveVersion = newSaveVersion,
        };
    }

    public void ChooseLocalPressed()
    {
        Choose(false);
    }

    public void ChooseCloudPressed()
    {
        Choose(true);
    }

    void Choose(bool cloud)
    {
        if (_chosen || _data == null)
        {
            return;
        }
        _chosen = true;
        _data.p1 = cloud;
        TryHide(true);
        if (_callback != null)
        {
            _callback(_data);
        }
    }

    /// <summary>
    /// The dialog stays until a save is picked.
    /// </summary>
    protected override bool CanHide()
    {
        return _chosen;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (instance == this)
        {
            instance = null;
        }
    }
}
