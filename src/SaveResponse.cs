using System.Collections.Generic;

/// <summary>
/// The server's answer to a save (put2): the save version it stored, echoed device id, and what the
/// save asked for or the server has for the player. Short names keep the reply small; a part is
/// null when not sent.
/// </summary>
public class SaveResponse
{
	/// <summary>
	/// The stored save version; -2 when the server kept a newer save, other negatives on error.
	/// </summary>
	public int saveVersion;
	public string deviceId;

	/// <summary>
	/// Guid response: a new guid for a new account, or an existing one with its save (pdJson).
	/// </summary>
	public GuidResponse gr;

	/// <summary>Tuning.</summary>
	public TuningData t;

	/// <summary>Dynamic tuning.</summary>
	public DynamicTuning[] dt;

	/// <summary>Promotions.</summary>
	public PromoInfo[] p;

	/// <summary>Piggy bank level info.</summary>
	public PiggyBankInfo b;

	/// <summary>Tournament list.</summary>
	public Tournament[] tl;

	/// <summary>Gift info.</summary>
	public FreeGiftResponse gi;

	/// <summary>Server spins by theme.</summary>
	public Dictionary<string, string> s;

	/// <summary>Quest list text.</summary>
	public string ql;
}
