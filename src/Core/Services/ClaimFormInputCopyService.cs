/*
 * Turns a set of form inputs into claim form inputs bound to one claim and claim result. Each
 * input is copied field by field, then parent links are rewritten from the source ids to the ids
 * of the new copies.
 */
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Services
{
    public class ClaimFormInputCopyService: IClaimFormInputCopyService
    {
        /// <summary>
        /// Example: source A (Id 1) and child B (ParentFormInputId 1) become A' (Id 10) and B'
        /// whose parent is rewritten to 10. Parents not in the set keep their original id. With
        /// duplicate source ids, the last copy wins.
        /// </summary>
        public IEnumerable<ClaimFormInput> ConvertFormInputsToClaimForInputs(IEnumerable<FormInput> formInputs, Guid claimResultId, Guid claimId)
        {
            var parentIdsToUpdate = new Dictionary<Guid, Guid>();
            // ToList runs the selection once so the id map is complete before the remap loop; a
            // lazy sequence would rebuild the copies on each enumeration.
            var convertedForms = formInputs.Select(s =>
            {
                var convertedForm = ClaimFormInputCopy(s, claimResultId, claimId);
                parentIdsToUpdate[s.Id.Value] = convertedForm.Id.Value;
                return convertedForm;
            }).ToList();

            foreach (var input in convertedForms)
            {
                if (input.ParentFormInputId is { } parentId &&
                    parentIdsToUpdate.ContainsKey(parentId))
                {
                    // Find and update the corresponding converted form
                    input.ParentFormInputId = parentIdsToUpdate[parentId];
                }
            }

            return convertedForms;
        }

        /// <summary>
        /// ParentFormInputId still holds the source id here; the caller remaps it.
        /// </summary>
        private ClaimFormInput ClaimFormInputCopy(FormInput input, Guid claimResultId, Guid claimId)
        {
            return new ClaimFormInput()
            {
                ClaimId = claimId,
                FormId = input.FormId,
                FormTextId = input.FormTextId,
                ParentFormOptionId = input.ParentFormOptionId,
                IsOptional = input.IsOptional,
                NodeTitle = input.NodeTitle,
                IsReportVisible = input.IsReportVisible,
                FormOptionTypeId = input.FormOptionTypeId,
                ParentFormInputId = input.ParentFormInputId,
                SubFormId = input.SubFormId,
                SortOrder = input.SortOrder,
                Placeholder = input.Placeholder,
                FormInputTypeId = input.FormInputTypeId,
                ClaimResultId = claimResultId
            };
        }
    }
}
