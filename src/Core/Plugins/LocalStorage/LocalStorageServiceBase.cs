/*
 * Keeps named values and byte data for the app. Put and Get turn objects into JSON text with
 * Newtonsoft and pass it either to SecureStorage or to Write and Read, which keep it as a file
 * named by the key under the app data directory. PutData and GetData do the same with raw bytes,
 * which are Base64-encoded when they go to SecureStorage. File paths come from GetPath, and file
 * reads, writes and deletes run under one lock held by each instance.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Plugins.LocalStorage;

/// <summary>
/// Values and data live as files under FileSystem.AppDataDirectory (objects as JSON, data as raw
/// bytes); with secure they go to the platform SecureStorage instead.
/// An unnamed value is stored under its type's full name.
/// </summary>
public class LocalStorageServiceBase : ILocalStorageService
{
    /// <summary>
    /// Stops a read in one thread of this instance from overlapping a write or delete in another;
    /// separate instances each have their own lock.
    /// </summary>
    private readonly object _fileLock = new();
    private readonly ILogger<LocalStorageServiceBase> _Log;

    public LocalStorageServiceBase(ILogger<LocalStorageServiceBase> log)
    {
        _Log = log;
    }

    #region Values

    /// <summary>
    /// The key is the static type argument's full name, so a value put through a base-type variable
    /// is stored under the base type's name, and Get&lt;TEntity&gt;() must use that same type to
    /// find it.
    /// </summary>
    public bool Put<TEntity>(TEntity entity) => Put(typeof(TEntity).FullName, entity, false);

    public bool Put<TEntity>(TEntity entity, bool secure) => Put(typeof(TEntity).FullName, entity, secure);

    public bool Put<TEntity>(string name, TEntity entity) => Put(name, entity, false);

    /// <summary>
    /// Reports failure as false instead of throwing: serialization, SecureStorage and file errors
    /// are logged with the name and swallowed. A secure write blocks the caller until SetAsync
    /// finishes.
    /// </summary>
    public bool Put<TEntity>(string name, TEntity entity, bool secure)
    {
        try
        {
            var json = JsonConvert.SerializeObject(entity);
            if (secure)
                SecureStorage.Default.SetAsync(name, json).GetAwaiter().GetResult();
            else
                Write(name, json);
            return true;
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "Failed to store {Name}", name);
            return false;
        }
    }

    public TEntity Get<TEntity>() => Get<TEntity>(typeof(TEntity).FullName, false);

    public TEntity Get<TEntity>(bool secure) => Get<TEntity>(typeof(TEntity).FullName, secure);

    public TEntity Get<TEntity>(string name) => Get<TEntity>(name, false);

    public TEntity Get<TEntity>(string name, bool secure)
    {
        try
        {
            var json = secure ? SecureStorage.Default.GetAsync(name).GetAwaiter().GetResult() : Read(name);
            // An absent key or file gives null here and so returns default(TEntity), null for
            // reference types or 0 for int. A caller cannot tell that apart from a stored default.
            return string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<TEntity>(json);
        }
        catch (Exception ex)
        {
            // Malformed JSON or a SecureStorage error also ends here and yields default.
            _Log.LogError(ex, "Failed to read {Name}", name);
            return default;
        }
    }

    #endregion

    #region Data

    public void PutData(string name, byte[] data) => PutData(name, data, false);

    /// <summary>
    /// Unlike Put, errors here reach the caller. Secure data is stored as Base64 text because
    /// SecureStorage holds strings.
    /// </summary>
    public void PutData(string name, byte[] data, bool secure)
    {
        if (secure)
        {
            SecureStorage.Default.SetAsync(name, Convert.ToBase64String(data)).GetAwaiter().GetResult();
            return;
        }

        var path = GetPath(name);
        lock (_fileLock)
        {
            // Creates the parent folder so a name with subfolders, such as "photos/a.jpg", can be
            // written. A folder that already exists is left as it is.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllBytes(path, data);
        }
    }

    public byte[] GetData(string name) => GetData(name, false);

    public byte[] GetData(string name, bool secure)
    {
        if (secure)
        {
            var value = SecureStorage.Default.GetAsync(name).GetAwaiter().GetResult();
            // A missing key gives null. Text that is not Base64 makes FromBase64String throw.
            return value == null ? null : Convert.FromBase64String(value);
        }

        var path = GetPath(name);
        lock (_fileLock)
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
    }

    public void Delete(string name) => Delete(name, false);

    public void Delete(string name, bool secure)
    {
        // A null or empty name does nothing in both stores.
        if (string.IsNullOrEmpty(name))
            return;

        if (secure)
        {
            SecureStorage.Default.Remove(name);
            return;
        }

        var path = GetPath(name);
        lock (_fileLock)
        {
            if (File.Exists(path))
                File.Delete(path);
        }
    }

    #endregion

    #region Files

    /// <summary>
    /// Replaces the whole file. Put uses this for values that are not secure, so a JSON value and
    /// raw text written under the same key share one file.
    /// </summary>
    public void Write(string key, string value)
    {
        var path = GetPath(key);
        lock (_fileLock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, value);
        }
    }

    /// <summary>
    /// Looks only in the file store, not in SecureStorage.
    /// </summary>
    public bool Exists(string key) => !string.IsNullOrEmpty(key) && File.Exists(GetPath(key));

    public string Read(string key)
    {
        var path = GetPath(key);
        lock (_fileLock)
            return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    /// <summary>
    /// A full path is returned as it is; a name is placed in the app data directory.
    /// </summary>
    public string GetPath(string fileName) => Path.Combine(FileSystem.AppDataDirectory, fileName);

    /// <summary>
    /// Compares the free bytes on the drive that holds app data with the required size, strictly
    /// greater. For example, 5000000 free and 5000000 required gives false.
    /// </summary>
    public bool HasSpaceForNewPhoto(int requiredFileSize)
        => new DriveInfo(Path.GetPathRoot(Path.GetFullPath(FileSystem.AppDataDirectory))!).AvailableFreeSpace > requiredFileSize;

    #endregion
}
