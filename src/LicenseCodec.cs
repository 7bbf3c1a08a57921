using System.Security.Cryptography;
using System.Text;

namespace DALRIRIO.Licensing;

/// <summary>
/// Encrypts stored license data with a key derived from the machine id, so a file copied to
/// another machine cannot be read there as its own.
/// </summary>
public static class LicenseCodec
{
    /// <summary>
    /// AES with the SHA-256 of the machine id as key; a fresh random IV stands in front of the
    /// ciphertext, and the whole is returned as Base64 text.
    /// </summary>
    public static string EncryptForStorage(string plainText, string machineId)
    {
        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(machineId));
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
        return Convert.ToBase64String([.. aes.IV, .. cipher]);
    }
}
