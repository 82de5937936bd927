/*
 * Exposes a key and IV pair as two byte arrays.
 */
namespace Lightning.MAUI.Core.Services;

public interface IEncryptionKeyProvider
{
    (byte[] Key, byte[] IV) KeyPair { get; }
}
