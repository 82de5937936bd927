/*
 * Declares a store of inspection data for one claim: read-only views of forms, input types,
 * inputs, options, texts, results and lines of business, with Initialize taking a claim id and a
 * Cleanup call. Because the collections are exposed as IReadOnlyCollection, callers change the
 * data through the insert, save and delete methods.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Services;
public interface IInspectionDataManagerService
{
    IReadOnlyCollection<Form> Forms { get; }
    IReadOnlyCollection<FormInputType> FormInputTypes { get; }
    IReadOnlyCollection<ClaimFormInput> ClaimFormInputs { get; }
    IReadOnlyCollection<ClaimInputResult> ClaimInputResults { get; }
    IReadOnlyCollection<ClaimResult> ClaimResults { get; }
    IReadOnlyCollection<FormOption> FormOptions { get; }
    IReadOnlyCollection<FormOptionType> FormOptionTypes { get; }
    IReadOnlyCollection<FormInput> FormInputs { get; }
    IReadOnlyCollection<FormText> FormTexts { get; }
    IReadOnlyCollection<FormLineOfBusiness> FormLineOfBusinesses { get; }
    IReadOnlyCollection<LineOfBusiness> LineOfBusinesses { get; }
    Task Initialize(Guid claimId);
    Task InsertNewClaimFormInputs(IEnumerable<ClaimFormInput> claimFormInputs);
    Task SaveClaimFormInput(ClaimFormInput claimFormInput);
    /// <summary>
    /// Removes claim input results and claim form inputs in one call; isDeleteLocalOnly defaults to
    /// false.
    /// </summary>
    Task DeleteInspectionData(IEnumerable<ClaimInputResult> claimInputResults, IEnumerable<ClaimFormInput> claimFormInputs, bool isDeleteLocalOnly = false);
    Task SaveClaimResult(ClaimResult currentClaimResult);
    Task SaveClaimInputResult(ClaimInputResult claimInputResult);
    void Cleanup();
}
