/*
 * Declares calls that create a document for a nullable claim id, either whole or limited by a map
 * of report names to flags.
 */
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Contracts;

public interface IDocumentationServiceClient
{
    Task<ServiceResult> CreateDocument(Guid? claimId);
    Task<ServiceResult> CreatePartialDocument(Guid? claimId, Dictionary<string, bool> reports);
}
