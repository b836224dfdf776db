using System.Text;
using UnityEngine;

/// <summary>
/// The fields the game posts to its server with a request, signed like every validating message:
/// each request names the player (guid, deviceId) and fills the fields its endpoint reads. With a
/// request id (rid) the server's reply must carry the same id to validate.
/// </summary>
public class PostData : ValidatingMessage
{
	public string guid;
	public string deviceId;
	public string giftGuid;
	public string json;
	public string snId;
	public int snType;
	public string forcePromo;
	public string log;
	public string gameVersion;
	public string isError;

	public PostData() : this(false)
	{
	}

	public PostData(bool useRequestId)
	{
		if (DataPersister.instance != null && DataPersister.instance._data != null)
		{
			guid = DataPersister.instance._data.guid;
		}
		deviceId = HelperMethods.DeviceId;
		if (useRequestId)
		{
			rid = Random.Range(int.MinValue, int.MaxValue);
		}
	}

	private static StringBuilder sb = new StringBuilder();

	/// <summary>
	/// The signed fields, comma-joined in declaration order.
	/// </summary>
	public override string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append(guid);
		sb.Append(",");
		sb.Append(deviceId);
		sb.Append(",");
		sb.Append(giftGuid);
		sb.Append(",");
		sb.Append(json);
		sb.Append(",");
		sb.Append(snId);
		sb.Append(",");
		sb.Append(snType);
		sb.Append(",");
		sb.Append(forcePromo);
		sb.Append(",");
		sb.Append(log);
		sb.Append(",");
		sb.Append(gameVersion);
		sb.Append(",");
		sb.Append(isError);
		return sb.ToString();
	}

	/// <summary>
	/// Signs the message and puts every field in a form, the hash and request id included.
	/// </summary>
	public WWWForm HashMessageAndGetForm()
	{
		SetHash();
		var form = new WWWForm();
		form.AddField("guid", guid);
		form.AddField("deviceId", deviceId);
		form.AddField("giftGuid", giftGuid);
		form.AddField("json", json);
		form.AddField("snId", snId);
		form.AddField("snType", snType);
		form.AddField("forcePromo", forcePromo);
		form.AddField("log", log);
		form.AddField("gameVersion", gameVersion);
		form.AddField("isError", isError);
		form.AddField("rid", rid);
		form.AddField("hash", hash);
		return form;
	}

	/// <summary>
	/// The signed message as UTF-8 JSON, for uploads too large for a form (log dumps).
	/// </summary>
	public byte[] CreateUploadBytes()
	{
		SetHash();
		return Encoding.UTF8.GetBytes(JsonFx.Json.JsonWriter.Serialize(this));
	}

	public override string ToString()
	{
		return string.Format("guid({0}) deviceId({1}) giftGuid({2}) snId({3}) snType({4}) rid({5})",
			guid, deviceId, giftGuid, snId, snType, rid);
	}
}
