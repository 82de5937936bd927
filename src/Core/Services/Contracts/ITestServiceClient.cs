/*
 * Declares a single ping call that returns a ServiceResult with no data.
 */
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Contracts;

public interface ITestServiceClient
{
    Task<ServiceResult> PingAsync();
}
