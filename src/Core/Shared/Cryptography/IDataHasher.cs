namespace Lightning.MAUI.Core.Shared.Cryptography;

/// <summary>
/// Hashing contract; the stored form of a hash is Base64 text.
/// </summary>
public interface IDataHasher
{

    /// <summary>
    /// Creates a hash value for the given input
    /// </summary>
    /// <param name="input">Input value</param>
    /// <returns>Hash value for the given input</returns>
    byte[] GetHashForInput(string input);

    /// <summary>
    /// Checks whether the given input is hash-match for the given Base64-encoded hash-value (by hashing it first and then comparing the result)
    /// </summary>
    /// <param name="input">Value to be compared for hash-match</param>
    /// <param name="base64HashedValue">Base64-encoded hash-value to be compared to</param>
    /// <returns>Flag indicating whether the given values are hash-match or not</returns>
    bool IsInputMatchForHashedValue(string input, string base64HashedValue);
}
