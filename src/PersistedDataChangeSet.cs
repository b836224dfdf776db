/*
 * Holds one group of PD changes with its id range, keeping each change both as an object and as a
 * type name plus JSON string. It also builds the comma-joined text used for its message hash.
 * AddChange fills slots in order and reserves the last one for the checksum that EndChanges
 * appends. MoveChanges drains this set into another one when the manager merges queued sets.
 */
using System;
using System.Text;

public class PersistedDataChangeSet : EncryptedMessage
{
    /// <summary>
    /// Slot count of the change arrays; ordinary changes may fill one fewer, leaving room for the
    /// checksum.
    /// </summary>
    public const int MAX_CHANGES_PER_CHANGE_SET = 50;

    public string _guid;
    public string _pdSnapshot;
    public ulong  _minChangeId;
    public ulong  _maxChangeId;
    public string[] _changeTypes;
    public string[] _changes;

    /// <summary>
    /// Kept out of JSON, so only _changeTypes and _changes carry the changes when the set is
    /// serialized.
    /// </summary>
    [JsonFx.Json.JsonIgnore]
    public PersistedDataChangeInfoBase[] _rawChanges;
    
    public int    _numChanges;
    public int _gameVersion;
    
    public TuningData _tuningData;
    
    public PersistedDataChangeSet()
    {
        // Only _rawChanges is allocated here; _changes and _changeTypes stay null unless set
        // elsewhere.
        _rawChanges = new PersistedDataChangeInfoBase[MAX_CHANGES_PER_CHANGE_SET];
    }
    
    public PersistedDataChangeSet(ulong changeId)
    {
        _minChangeId = changeId;
        _changes = new string[MAX_CHANGES_PER_CHANGE_SET];
        _rawChanges = new PersistedDataChangeInfoBase[MAX_CHANGES_PER_CHANGE_SET];
        _changeTypes = new string[MAX_CHANGES_PER_CHANGE_SET];
        _gameVersion = 154;
    }

    void VerifyChangeSetState()
    {
    }

    public bool MoveChanges(PersistedDataChangeSet targetChangeSet)
    {
        // The move is limited to the target's free space and to this set's count. A target holding
        // 45 and a source holding 8 moves 5, and the remaining 3 shift down to slots 0-2.
        var targetChangeSetRemainingCapacity = MAX_CHANGES_PER_CHANGE_SET - targetChangeSet._numChanges;
        var amountToMove = targetChangeSetRemainingCapacity;

        ZENLANIX.Debug.Log(string.Format("PersistedDataChangeSet: moving changes to another set. myChangeId({0}) targetChangeId({1}) amountToMove({2}) myCount({3}) targetCount({4})",
            _minChangeId, targetChangeSet._minChangeId, amountToMove, _numChanges, targetChangeSet._numChanges));
        
        amountToMove = Math.Min(_numChanges, amountToMove);
        
        for (int i = 0; i < _numChanges; i++)
        {
            if (i < amountToMove)
            {
                // i want to move a change to target
                if (_rawChanges[i] == null)
                {
                    return false;
                }
                targetChangeSet.AddChange(_rawChanges[i]);
                _changes[i] = null;
            }
            else
            {
                var j = i - amountToMove;
                _changeTypes[j] = _changeTypes[i];
                _changes[j] = _changes[i];
                _rawChanges[j] = _rawChanges[i];

                // Vacated slots get the base type name and null data.
                _changeTypes[i] = typeof(PersistedDataChangeInfoBase).ToString();
                _changes[i] = null;
                _rawChanges[i] = null;
            }
        }
        
        _numChanges = _numChanges - amountToMove;
        // The target now ends at this set's first id, the id the manager expects the server to
        // confirm.
        targetChangeSet._maxChangeId = _minChangeId;
        
        targetChangeSet.VerifyChangeSetState();
        return true;
    }
    
    public bool AddChange(PersistedDataChangeInfoBase change)
    {
        // Only the first change is stamped with the set's first id.
        if (_numChanges == 0)
        {
            change._cid = _minChangeId;
        }
        
        var changeType = change.GetType();
        var isChecksum = changeType == typeof(PersistedDataChangeInfoChecksum);
        // Ordinary changes stop at 49, leaving slot 49 free for the checksum, while a checksum may
        // use all 50. A full set returns false without storing the change.
        var maxChanges = MAX_CHANGES_PER_CHANGE_SET + (isChecksum ? 0 : -1);

        if (_numChanges >= maxChanges)
        {
            return false;
        }
    
        _rawChanges[_numChanges]   = change;
        _changeTypes[_numChanges] = changeType.ToString();
        _changes[_numChanges] = JsonFx.Json.JsonWriter.Serialize(change);
        
        _numChanges++;
        VerifyChangeSetState();
        return true;
    }

    public void EndChanges(Brain brain)
    {        
        VerifyChangeSetState();
        
        var pd = brain._pd;
        var checksum = pd.GetHash();
        var checksumInfo = new PersistedDataChangeInfoChecksum {_checksum = checksum};
        AddChange(checksumInfo);

        // When there is no snapshot and strictPdcv is off, the PD is hashed and serialized into
        // the set.
        if (_pdSnapshot == null &&
            !brain._tuningData.strictPdcv)
        {
            pd.SetHash();
            _pdSnapshot = JsonFx.Json.JsonWriter.Serialize(pd);
        }
    }

    public static StringBuilder sb = new StringBuilder();
    public override string GetHashMessage()
    {
        // The shared builder is cleared first, and fields are joined with commas in a fixed order,
        // so reordering them changes the message.
        sb.Length = 0;
        sb.Append(_guid);
        sb.Append(",");
        sb.Append(_deviceId);
        sb.Append(",");
        sb.Append(_pdSnapshot);
        sb.Append(",");
        sb.Append(_minChangeId);
        sb.Append(",");
        sb.AppendSpecial(_changeTypes);
        sb.Append(",");
        sb.AppendSpecial(_changes);
        sb.Append(",");
        sb.Append(_gameVersion);
        return sb.ToString();
    }

    public override string ToString()
    {
        return string.Format("changeId({0}-{1}) numChanges({2})",
            _minChangeId, _maxChangeId, _numChanges);
    }

    public string _deviceId { get; set; }
}
