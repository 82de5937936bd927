/*
 * Declares generic create, read, update and delete calls for a model type T keyed by U. Each call
 * returns a ServiceResult, and the read calls also carry the fetched data.
 */
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Contracts;

public interface ICrud<T, U> where T : ISharedModel<U>
{
    Task<ServiceResult> Create(T value);
    Task<ServiceResult<IList<T>>> Retrieve();
    Task<ServiceResult<T>> RetrieveById(U id);
    Task<ServiceResult> Update(T value);
    Task<ServiceResult> Delete(T value);
    Task<ServiceResult> DeleteById(U id);
}
