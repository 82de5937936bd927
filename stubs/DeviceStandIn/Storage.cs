// Stands in for the phone's storage under MAUI Essentials: Preferences (Android SharedPreferences),
// SecureStorage (the Android keystore-backed store) and FileSystem (the app's data, cache and
// packaged assets), all kept in files under one folder.
using System.Globalization;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace DeviceStandIn;

/// <summary>Preferences kept in a JSON file, one section per shared name.</summary>
public sealed class PreferencesStandIn(string path) : IPreferences
{
    readonly Dictionary<string, Dictionary<string, string>> _values = JsonFile.Read<Dictionary<string, Dictionary<string, string>>>(path);

    public bool ContainsKey(string key, string sharedName = null)
    {
        lock (_values) return Section(sharedName).ContainsKey(key);
    }

    public void Remove(string key, string sharedName = null)
    {
        lock (_values) { Section(sharedName).Remove(key); JsonFile.Write(path, _values); }
    }

    public void Clear(string sharedName = null)
    {
        lock (_values) { Section(sharedName).Clear(); JsonFile.Write(path, _values); }
    }

    /// <summary>
    /// Any value type is stored here through Convert.ToString, so a decimal or a char is kept
    /// without complaint, while MAUI Preferences throws NotSupportedException for any type outside
    /// string, the built-in numbers, bool, DateTime and DateTimeOffset.
    /// </summary>
    public void Set<T>(string key, T value, string sharedName = null)
    {
        lock (_values)
        {
            if (value == null) Section(sharedName).Remove(key);
            else Section(sharedName)[key] = value switch
            {
                DateTime d => d.ToBinary().ToString(CultureInfo.InvariantCulture),
                DateTimeOffset o => o.ToString("O", CultureInfo.InvariantCulture),
                _ => Convert.ToString(value, CultureInfo.InvariantCulture),
            };
            JsonFile.Write(path, _values);
        }
    }

    public T Get<T>(string key, T defaultValue, string sharedName = null)
    {
        string text;
        lock (_values)
            if (!Section(sharedName).TryGetValue(key, out text)) return defaultValue;
        try
        {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(DateTime)) return (T)(object)DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture));
            if (type == typeof(DateTimeOffset)) return (T)(object)DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
            return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
        {
            return defaultValue;
        }
    }

    Dictionary<string, string> Section(string sharedName)
    {
        sharedName ??= "";
        if (!_values.TryGetValue(sharedName, out var section)) _values[sharedName] = section = new();
        return section;
    }
}

/// <summary>Secure storage kept in a JSON file.</summary>
public sealed class SecureStorageStandIn(string path) : ISecureStorage
{
    /// <summary>
    /// Values are kept as plain text in the JSON file, whereas MAUI SecureStorage on Android
    /// encrypts each value with a key held in the Android keystore before storing it.
    /// </summary>
    readonly Dictionary<string, string> _values = JsonFile.Read<Dictionary<string, string>>(path);

    public Task<string> GetAsync(string key)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        lock (_values) return Task.FromResult(_values.GetValueOrDefault(key));
    }

    public Task SetAsync(string key, string value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        ArgumentNullException.ThrowIfNull(value);
        lock (_values) { _values[key] = value; JsonFile.Write(path, _values); }
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        lock (_values)
        {
            var removed = _values.Remove(key);
            JsonFile.Write(path, _values);
            return removed;
        }
    }

    public void RemoveAll()
    {
        lock (_values) { _values.Clear(); JsonFile.Write(path, _values); }
    }
}

/// <summary>
/// App data and cache folders under the device folder; packaged assets are read from
/// <see cref="PackageDirectory"/> (default: the program's own folder).
/// </summary>
public sealed class FileSystemStandIn : IFileSystem
{
    public FileSystemStandIn(string folder)
    {
        AppDataDirectory = Directory.CreateDirectory(Path.Combine(folder, "files")).FullName;
        CacheDirectory = Directory.CreateDirectory(Path.Combine(folder, "cache")).FullName;
    }

    /// <summary>The folder that stands in for the app package's assets.</summary>
    public static string PackageDirectory { get; set; } = AppContext.BaseDirectory;

    public string AppDataDirectory { get; }

    public string CacheDirectory { get; }

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(PackagePath(filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(PackagePath(filename)));

    static string PackagePath(string filename)
    {
        ArgumentNullException.ThrowIfNull(filename);
        return Path.Combine(PackageDirectory, filename.Replace('\\', '/').TrimStart('/'));
    }
}

/// <summary>Reads and writes the JSON files behind the storage stand-ins.</summary>
static class JsonFile
{
    public static T Read<T>(string path) where T : new() =>
        File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path)) ?? new T() : new T();

    public static void Write<T>(string path, T value) => File.WriteAllText(path, JsonSerializer.Serialize(value));
}
