using System;
using System.Security.Cryptography;

/// <summary>
/// Hashes for message checksums. Hash gives the 12-character checksum that signs validating
/// messages and leads a save payload (ValidatingMessage.CONST_CHECKSUM_LENGTH): the first 9 bytes
/// of the SHA-256 of the data in Base64. GetHashCode gives a 32-bit FNV-1a hash, used as a seed.
/// </summary>
public static class SimpleHash
{
    const int CHECKSUM_BYTES = 9;

    public static string Hash(byte[] data)
    {
        byte[] digest;
        using (SHA256 sha = SHA256.Create())
        {
            digest = sha.ComputeHash(data ?? new byte[0]);
        }
        return Convert.ToBase64String(digest, 0, CHECKSUM_BYTES);
    }

    public static uint GetHashCode(byte[] data)
    {
        uint hash = 2166136261;
        if (data != null)
        {
            for (int i = 0; i < data.Length; i++)
            {
                hash ^= data[i];
                hash *= 16777619;
            }
        }
        return hash;
    }
}
