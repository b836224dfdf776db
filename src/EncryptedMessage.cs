/*
 * Turns messages into hashed, serialized and encrypted payloads, and turns such payloads back into
 * objects. Each decrypt path returns null and logs when decryption, checksum extraction, checksum
 * matching or JSON parsing fails.
 */
using System;
using ZENLANIX;
using JsonFx.Json;

public class EncryptedMessage : ValidatingMessage {

  public EncryptedMessage() {}

  public string GetEncryptedMessage() {
    // The hash is set before serializing, so it goes out inside the JSON.
    SetHash();
    var msg = JsonFx.Json.JsonWriter.Serialize(this);
    return SimpleEncryption.Encrypt(msg);
  }

  public byte[] GetEncryptedMessageBytes() {
    SetHash();
    var msg = JsonFx.Json.JsonWriter.Serialize(this);
    return SimpleEncryption.EncryptBytes(msg);
  }

  /// <summary>
  /// Returns the raw decrypted JSON without parsing or validating it.
  /// </summary>
  public static string StaticGetDecryptedMessage(string msg) {
    string json = SimpleEncryption.Decrypt(msg, false);
    return json;
  }

  public static T DecryptMessage<T>(string msg, bool utf8 = false) where T : class {
    string json = SimpleEncryption.Decrypt(msg, utf8); 
    // An empty or null decrypt result counts as a failed decrypt.
    if (!string.IsNullOrEmpty(json)) {
      var value = HelperMethods.ParseJson<T>(json);
      if (value == null) {
        Debug.Log("ValidatingMessage Decrypt: decrypt success but json parse failed");
        return null;
      }
      return value;
    }
    else {
      Debug.Log("ValidatingMessage Decrypt: decrypt failed. " + msg);
      return null;
    }
  }
  
  public static T DecryptMessageV2<T>(string msg, bool utf8 = false) where T : class {
    // The decrypted bytes must start with a UTF-8 checksum of CONST_CHECKSUM_LENGTH bytes followed
    // by the JSON. For example, 112 bytes split into a 12-byte checksum and 100 bytes of JSON.
    byte[] data = SimpleEncryption.DecryptBytes(msg);
    if (data == null) {
      Debug.Log($"DecryptMessageV2: decryption: {typeof(T)}, {msg}");
      return null;
    }
    string checksum = null;
    try {
      checksum = StringExtensions.GetStringUtf8(data, 0, CONST_CHECKSUM_LENGTH);
    }
    catch (Exception e) {
      Debug.Log($"DecryptMessageV2: failed getting checksum: {e.GetType()}, {e.Message}, {typeof(T)}, {msg}");
      return null;
    }
    if (checksum.IsEmpty()) {
      Debug.Log($"DecryptMessageV2: failed getting checksum: {typeof(T)}, {msg}");
      return null;
    }

    string json = null;
    try {
      json = StringExtensions.GetStringUtf8(data, CONST_CHECKSUM_LENGTH, data.Length - CONST_CHECKSUM_LENGTH);
    } catch (Exception e) {
      Debug.Log($"DecryptMessageV2: failed getting json: {e.GetType()}, {e.Message}, {typeof(T)}, {msg}");
      return null;
    }
    if (json.IsEmpty()) {
      Debug.Log($"DecryptMessageV2: failed getting json: {typeof(T)}, {msg}");
      return null;
    }

    // The checksum is recomputed from the JSON text itself; any mismatch rejects the message
    // before parsing.
    var jsonChecksum = json.GetValidatingMessageHash();
    if (checksum != jsonChecksum) {
      Debug.Log($"DecryptMessageV2: checksum doesnt match! cheater? {typeof(T)}, {json}");
      return null;
    }

    var value = HelperMethods.ParseJson<T>(json);
    if (value == null) {
      Debug.Log($"DecryptMessageV2: decrypt success but json parse failed: {typeof(T)}, {json}");
      return null;
    }
    return value;
  }
}
