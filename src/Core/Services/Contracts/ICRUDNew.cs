using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Contracts;

/// <summary>
/// CRUD variant where every read and delete also takes a T argument next to the id.
/// </summary>
public interface ICrudNew<T, U> where T : ISharedModel<U>
{
    Task<ServiceResult> Create(T value);
    /// <summary>
    /// Retrieve takes a T value as an argument, unlike the parameterless Retrieve in ICrud.
    /// </summary>
    Task<ServiceResult<IList<T>>> Retrieve(T t);
    Task<ServiceResult<T>> RetrieveById(U id, T t);
    Task<ServiceResult> Update(T input);
    Task<ServiceResult> Delete(T input);
    Task<ServiceResult> DeleteById(U id, T t);
}

/// <summary>
/// Marks a model that syncs through ISynchronizerNew and an ICrudNew client.
/// </summary>
public interface ICrudNew
{
}

/// <summary>
/// One-argument form that a client declares for each model it serves next to ICrudNew&lt;T, U&gt;.
/// </summary>
public interface ICrudNew<T>
{
}
