using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Encryption of save and server messages. A message is the UTF-8 text encrypted with AES-256
/// (CBC, PKCS7) under the game's key, a fresh 16-byte IV in front, the whole in Base64, so
/// Encrypt and the Decrypt calls are an exact pair. EncryptBytes gives the same Base64 text as
/// bytes, for posting as a request body. Decryption returns null when the text is not a message
/// made this way.
/// </summary>
public static class SimpleEncryption
{
    const string KEY_SOURCE = "slots-save-message-key-v2";
    const int IV_LENGTH = 16;

    static byte[] _key;

    public static string Encrypt(string message)
    {
        return Convert.ToBase64String(EncryptToBytes(Encoding.UTF8.GetBytes(message ?? string.Empty)));
    }

    public static byte[] EncryptBytes(string message)
    {
        return Encoding.UTF8.GetBytes(Encrypt(message));
    }

    /// <summary>
    /// The decrypted text. With utf8 the bytes must be valid UTF-8 (null otherwise); without it
    /// invalid sequences become replacement characters.
    /// </summary>
    public static string Decrypt(string message, bool utf8)
    {
        byte[] data = DecryptBytes(message);
        if (data == null)
        {
            return null;
        }
        try
        {
            Encoding encoding = utf8 ? new UTF8Encoding(false, true) : new UTF8Encoding(false, false);
            return encoding.GetString(data);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    /// <summary>
    /// The decrypted bytes (for a save payload: the 12-byte UTF-8 checksum, then the JSON).
    /// </summary>
    public static byte[] DecryptBytes(string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return null;
        }
        byte[] data;
        try
        {
            data = Convert.FromBase64String(message.Trim());
        }
        catch (FormatException)
        {
            return null;
        }
        if (data.Length <= IV_LENGTH)
        {
            return null;
        }

        byte[] iv = new byte[IV_LENGTH];
        Buffer.BlockCopy(data, 0, iv, 0, IV_LENGTH);
        try
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(GetKey(), iv))
            {
                return decryptor.TransformFinalBlock(data, IV_LENGTH, data.Length - IV_LENGTH);
            }
        }
        catch (CryptographicException)
        {
            return null;
        }
    }

    static byte[] EncryptToBytes(byte[] plain)
    {
        using (Aes aes = CreateAes())
        {
            aes.GenerateIV();
            byte[] iv = aes.IV;
            using (ICryptoTransform encryptor = aes.CreateEncryptor(GetKey(), iv))
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(iv, 0, iv.Length);
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                ms.Write(cipher, 0, cipher.Length);
                return ms.ToArray();
            }
        }
    }

    static Aes CreateAes()
    {
        Aes aes = Aes.Create();
        aes.KeySize = 256;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        return aes;
    }

    static byte[] GetKey()
    {
        if (_key == null)
        {
            using (SHA256 sha = SHA256.Create())
            {
                _key = sha.ComputeHash(Encoding.UTF8.GetBytes(KEY_SOURCE));
            }
        }
        return _key;
    }
}
