/*
 * A serializable friend record that adds a first name, a last name and a friend type to the id and
 * avatar URL of its base class. It supplies the display name and value equality over those five
 * fields.
 */
using System;

[Serializable]
public class FacebookUser : ScrollableAreaItem
{
  public enum FriendType
  {
    InvitableFriend,
    GameFriend,
    Self
  }

  public string _firstName;
  public string _lastName;
  public FriendType _type;

  public FacebookUser()
  {
  }

  public FacebookUser(string id, string firstName, string lastName, string avatarUrl)
  {
    _snId = id;
    _firstName = firstName;
    _lastName = lastName;
    _avatarUrl = avatarUrl;
  }

  protected override string GetName()
  {
    // Joins the two names, strips non-ASCII characters and trims. An empty result, for example
    // from two blank names, is shown as "?".
    var n = StringExtensions.CleanFromNonAscii(string.Format("{0} {1}", _firstName, _lastName)).Trim();
    return string.IsNullOrEmpty(n) ? "?" : n;
  }

  /// <summary>
  /// Copies the five fields into a new plain FacebookUser, so a derived instance comes back as the
  /// base type.
  /// </summary>
  public static FacebookUser FromT<T>(T user) where T : FacebookUser
  {
    return new FacebookUser()
    {
      _avatarUrl = user._avatarUrl,
        _firstName = user._firstName,
        _lastName = user._lastName,
        _snId = user._snId,
        _type = user._type
    };
  }

  public override string ToString()
  {
    return string.Format("<{0}> :: {1}", _snId, _name);
  }

  public override bool Equals(object obj)
  {
    if (obj == null) return false;

    var other = obj as FacebookUser;
    if (other != null)
    {
      return _snId == other._snId &&
        _firstName == other._firstName &&
        _lastName == other._lastName &&
        _avatarUrl == other._avatarUrl &&
        _type == other._type;
    }

    return false;
  }

  public override int GetHashCode()
  {
    // Hashes the same five fields that Equals compares, so equal users get equal hashes.
    return _avatarUrl.GetHashCode() ^ _firstName.GetHashCode() ^ _lastName.GetHashCode() ^ _snId.GetHashCode() ^
      _type.GetHashCode();
  }
}
