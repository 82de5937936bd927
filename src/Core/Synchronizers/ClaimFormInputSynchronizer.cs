/*
 * Declares the synchronizer for ClaimFormInput items on BaseClaimInspectionSynchronizer and passes
 * the claims service to the base. It supplies IgnoreFields as a fixed list of property names, held
 * once in a static array shared by every instance.
 */
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Services.Models.Inspection;
using Lightning.MAUI.Core.Shared.Enums;

namespace Lightning.MAUI.Core.Synchronizers {

    public class ClaimFormInputSynchronizer : BaseClaimInspectionSynchronizer<ClaimFormInput> {

        private static readonly string[] _ignoreFields = ["BulkId", "ClaimId", "ClaimResultId", "FormId", "FormTextId", "FormOptionId", "SortOrder", "IsOptional",
            "FormOptionTypeId", "FormInputTypeId", "NodeTitle", "SubFormId", "ClaimAssetCategoryId", "Placeholder", "IsReportVisible"];

        protected override string[] IgnoreFields => _ignoreFields;

        public ClaimFormInputSynchronizer(IClaimsService claimsService) : base(claimsService) { }

    }
}
