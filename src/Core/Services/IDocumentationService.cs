/*
 * Creates a full document, or a partial one from a dictionary of string keys mapped to bool flags.
 */
using Lightning.MAUI.Core.Shared.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services;

public interface IDocumentationService
{
    Task<ServiceResult> CreateDocument();

    Task<ServiceResult> CreatePartialDocument(Dictionary<string, bool> reports);
}
