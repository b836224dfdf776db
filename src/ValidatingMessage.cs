/*
 * Base for messages that carry a hash of their own content plus an optional random id. The hash is
 * recomputed on the receiving side and compared.
 */
using ZENLANIX;
using JsonFx.Json;

public class ValidatingMessage {
  /// <summary>
  /// Length of the checksum prefix read by DecryptMessageV2.
  /// </summary>
  public const int CONST_CHECKSUM_LENGTH = 12;
  public ValidatingMessage() {}
  public string hash { get; set; }
  public int rid { get; set; }

  /// <summary>
  /// Subclasses override this to choose which content is hashed; the base hashes an empty string.
  /// </summary>
  public virtual string GetHashMessage() => string.Empty;

  private string GetHashMessageInternal() {
    string bundle = null;
    // A nonzero rid is added to the hashed text, so "abc" with rid 7 becomes "abc,7".
    if (this.rid != 0) {
      bundle = string.Format("{0},{1}", GetHashMessage(), this.rid);
    }
    else {
      bundle = GetHashMessage();
    }
    return bundle;
  }

  public string GetHash() {
    string bundle = GetHashMessageInternal();

    // Encodes the text as UTF-16 (Encoding.Unicode) before hashing, so the same text must be
    // encoded the same way on both sides.
    var bytes = System.Text.Encoding.Unicode.GetBytes(bundle);
    return SimpleHash.Hash(bytes);
  }

  public void SetHash() => this.hash = GetHash();

  public static bool ValidateMessage(string json, string checksum) {
    string theirChecksum = json.GetValidatingMessageHash();
    if (theirChecksum != checksum) {
      Debug.LogErrorFormat("ValidateMessage failed! static");
      return false;
    }
    return true;
  }            

  public virtual bool ValidateMessage(int expectedRandomId = 0) {
    var ourHash = GetHash();

    string kind = string.Empty;
    // Passes when the stored hash matches and either expectedRandomId is 0 or it equals rid.
    // Otherwise the log records whether the "hash" or the "rid" check failed.
    if (this.hash == ourHash) {
      if (expectedRandomId == 0) {
        return true;
      }
      else if (expectedRandomId == this.rid) {
        return true;
      } 
      else {
        kind = "rid";
      }
    }
    else {
      kind = "hash";
    }

   
    Debug.LogErrorFormat("ValidateMessage failed: type({0}), kind({1}), clientGameVersion({2}), rid(us:{3} vs them:{4}), hash(us:{6} vs them:{5}), internalHash({7})", 
    this.GetType().Name,
    kind,
    154, 
    expectedRandomId, 
    this.rid, 
    this.hash, 
    ourHash,
    GetHashMessageInternal());
    return false;
  } 
}
