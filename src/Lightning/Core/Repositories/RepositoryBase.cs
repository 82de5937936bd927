using System.Linq.Expressions;
using Lightning.MAUI.Core.Contracts;
using SQLite;

namespace Lightning.Core.Repositories;

/// <summary>
/// Stores rows of T in one table of a SQLite file. Every repository of a user opens the same file;
/// sqlite-net shares one connection per file between them. Members other than Initialize and
/// Destroy throw RepositoryUninitializedException until Initialize has run.
/// </summary>
public abstract class RepositoryBase<T> : IRepository<T> where T : new()
{
    private SQLiteAsyncConnection _connection;

    #region Properties

    public bool Initialized => _connection != null;

    /// <summary>
    /// The connection to the store file.
    /// </summary>
    protected SQLiteAsyncConnection Connection => _connection ?? throw new RepositoryUninitializedException(typeof(T).Name);

    #endregion

    #region Initialization

    /// <summary>
    /// Opens storeFile (created when missing) and creates or migrates the table of T.
    /// </summary>
    public async Task Initialize(string storeFile)
    {
        // Without FullMutex the shared connection's lock serializes every write and transaction.
        _connection = new SQLiteAsyncConnection(storeFile, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
        await OnBeforeTableCreatedAsync();
        await _connection.CreateTableAsync<T>();
    }

    /// <summary>
    /// Drops the table of T and closes the file, so that it can be deleted. Does nothing before
    /// Initialize.
    /// </summary>
    public async Task Destroy()
    {
        if (_connection == null)
        {
            return;
        }

        await _connection.DropTableAsync<T>();
        await _connection.CloseAsync();
        _connection = null;
    }

    /// <summary>
    /// Runs after the file is opened and before the table of T is created.
    /// </summary>
    protected virtual Task OnBeforeTableCreatedAsync()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Whether the file already holds the table of T.
    /// </summary>
    protected async Task<bool> GetTableExistsAsync()
    {
        var mapping = await Connection.GetMappingAsync<T>();
        var columns = await Connection.GetTableInfoAsync(mapping.TableName);
        return columns.Count > 0;
    }

    #endregion

    #region IRepository

    public Task<List<T>> GetAllAsync()
    {
        return Connection.Table<T>().ToListAsync();
    }

    public Task<int> InsertAllAsync(IEnumerable<T> entities)
    {
        return Connection.InsertAllAsync(entities);
    }

    public Task<int> InsertOrReplaceAllAsync(IEnumerable<T> entities)
    {
        return Connection.InsertAllAsync(entities, "OR REPLACE");
    }

    /// <summary>
    /// Inserts the row, or replaces the row with the same primary key.
    /// </summary>
    public Task<int> SaveAsync(T entity)
    {
        return Connection.InsertOrReplaceAsync(entity);
    }

    public Task<int> UpdateAllAsync(IEnumerable<T> entities)
    {
        return Connection.UpdateAllAsync(entities);
    }

    /// <summary>
    /// Deletes by primary key; a null entity deletes nothing.
    /// </summary>
    public Task<int> DeleteAsync(T entity)
    {
        return entity == null ? Task.FromResult(0) : Connection.DeleteAsync(entity);
    }

    /// <summary>
    /// Deletes each entity by primary key in one transaction.
    /// </summary>
    public async Task<int> DeleteAllAsync(IEnumerable<T> entities)
    {
        var count = 0;
        await Connection.RunInTransactionAsync(connection =>
        {
            foreach (var entity in entities)
            {
                count += connection.Delete(entity);
            }
        });
        return count;
    }

    public Task<int> DeleteAllAsync()
    {
        return Connection.DeleteAllAsync<T>();
    }

    public Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate)
    {
        return Connection.Table<T>().FirstOrDefaultAsync(predicate);
    }

    public Task<List<T>> WhereAsync(Expression<Func<T, bool>> predicate)
    {
        return Connection.Table<T>().Where(predicate).ToListAsync();
    }

    public async Task<bool> AnyAsync(Expression<Func<T, bool>> predicate)
    {
        return await Connection.Table<T>().Where(predicate).Take(1).CountAsync() > 0;
    }

    public Task<int> CountAsync(Expression<Func<T, bool>> predicate)
    {
        return Connection.Table<T>().CountAsync(predicate);
    }

    #endregion
}
