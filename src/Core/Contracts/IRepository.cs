/*
 * Local store contract in two layers: a non-generic lifecycle part that initializes from a store
 * file, destroys the store and reports Initialized, and a typed part with async insert, replace,
 * update, delete and predicate queries over one entity type.
 */
using System.Linq.Expressions;

namespace Lightning.MAUI.Core.Contracts
{
    public interface IRepository
    {
        bool Initialized { get; }

        Task Initialize(string storeFile);
        Task Destroy();
    }

    public interface IRepository<T> : IRepository
    {
        Task<List<T>> GetAllAsync();
        Task<int> InsertAllAsync(IEnumerable<T> entities);
        Task<int> InsertOrReplaceAllAsync(IEnumerable<T> entities);
        Task<int> SaveAsync(T entity);
        Task<int> UpdateAllAsync(IEnumerable<T> entities);
        Task<int> DeleteAsync(T entity);
        Task<int> DeleteAllAsync(IEnumerable<T> entities);
        Task<int> DeleteAllAsync();

        /// <summary>
        /// Predicates are expression trees rather than compiled delegates, so an implementation can
        /// inspect them and translate them into store queries.
        /// </summary>
        Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate);
        Task<List<T>> WhereAsync(Expression<Func<T, bool>> predicate);
        Task<bool> AnyAsync(Expression<Func<T, bool>> predicate);
        Task<int> CountAsync(Expression<Func<T, bool>> predicate);
    }
}
