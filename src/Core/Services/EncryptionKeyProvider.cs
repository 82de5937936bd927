using Lightning.MAUI.Core.Plugins.LocalStorage;
using System.Security.Cryptography;

namespace Lightning.MAUI.Core.Services;

/// <summary>
/// Android per device unique encryption key provider.
/// </summary>
public class EncryptionKeyProvider : IEncryptionKeyProvider
{
    private readonly ILocalStorageService _LocalStorageService;
    /// <inheritdoc cref="IEncryptionKeyProvider"></inheritdoc>
    public EncryptionKeyProvider(ILocalStorageService localStorageService)
    {
        _LocalStorageService = localStorageService;
        // Initialization runs before the constructor returns, so KeyPair is set for callers
        // reading it right after construction.
        Initialize();
    }
    private void Initialize()
    {
        byte[] key, iv;
        key = _LocalStorageService.Get<byte[]>("MEDIA_ENCRYPT_KEY_1", secure: true);
        iv = _LocalStorageService.Get<byte[]>("MEDIA_ENCRYPT_KEY_2", secure: true);
        // The stored pair is reused only when both halves exist; if either is missing, a fresh key
        // and IV replace both.
        if (key != default && iv != default)
        {
            KeyPair = (key, iv);
            return;
        }

        // A new AesManaged instance comes with a random key and IV of its default sizes.
        using var aesManaged = new AesManaged();
        //Randomly generate a key 32 byte = 256 bits Required for AES-256
        KeyPair = (aesManaged.Key, aesManaged.IV);
        _LocalStorageService.Put("MEDIA_ENCRYPT_KEY_1", KeyPair.Key, secure: true);
        _LocalStorageService.Put("MEDIA_ENCRYPT_KEY_2", KeyPair.IV, secure: true);
    }
    /// <inheritdoc/>
    public (byte[] Key, byte[] IV) KeyPair { get; private set; }
}
