/// <summary>
/// Closes a change set with the hash of the persisted data after its changes.
/// </summary>
public class PersistedDataChangeInfoChecksum : PersistedDataChangeInfoBase
{
	public string _checksum;
}
