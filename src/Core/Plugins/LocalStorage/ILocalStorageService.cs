/*
 * Local storage contract. Typed Put and Get are overloaded to add an optional name and an optional
 * secure flag, and Put reports success as a bool. PutData, GetData and Delete always take a name,
 * with an optional secure flag. String key Write, Read and Exists work alongside these, together
 * with a file path lookup and a free space check for a new photo of a given size.
 */
namespace Lightning.MAUI.Core.Plugins.LocalStorage;

public interface ILocalStorageService
{
    bool Put<TEntity>(TEntity entity);

    bool Put<TEntity>(TEntity entity, bool secure);

    bool Put<TEntity>(string name, TEntity entity);

    bool Put<TEntity>(string name, TEntity entity, bool secure);

    void PutData(string name, byte[] data);

    void PutData(string name, byte[] data, bool secure);

    TEntity Get<TEntity>();

    TEntity Get<TEntity>(bool secure);

    TEntity Get<TEntity>(string name);

    TEntity Get<TEntity>(string name, bool secure);

    byte[] GetData(string name);

    byte[] GetData(string name, bool secure);

    void Delete(string name);

    void Delete(string name, bool secure);

    void Write(string key, string value);

    bool Exists(string key);

    string Read(string key);

    string GetPath(string fileName);

    bool HasSpaceForNewPhoto(int requiredFileSize);
}
