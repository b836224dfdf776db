/// <summary>
/// One change to the persisted data, sent to the server inside a PersistedDataChangeSet; _cid is
/// the change id, set on the first change of a set.
/// </summary>
public abstract class PersistedDataChangeInfoBase
{
	public ulong _cid;
}
