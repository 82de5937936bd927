using System.Security.Cryptography;

namespace Lightning.MAUI.Core.Shared.Cryptography;

/// <summary>
/// AES (CBC, PKCS7) over the per-device key and IV that IEncryptionKeyProvider keeps.
/// </summary>
public static class CryptoHelper
{
    public static byte[] EncryptData(byte[] data, byte[] key, byte[] iv)
    {
        using var aes = Aes.Create();
        aes.Key = key;
        return aes.EncryptCbc(data, iv);
    }

    public static byte[] DecryptData(byte[] data, byte[] key, byte[] iv)
    {
        using var aes = Aes.Create();
        aes.Key = key;
        return aes.DecryptCbc(data, iv);
    }
}
