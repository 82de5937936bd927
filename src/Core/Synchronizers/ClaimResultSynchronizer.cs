/*
 * Declares the synchronizer for ClaimResult items on BaseClaimInspectionSynchronizer; it only
 * forwards the claims service and returns its own static IgnoreFields list.
 */
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Services.Models.Inspection;
using Lightning.MAUI.Core.Shared.Enums;

namespace Lightning.MAUI.Core.Synchronizers {

    public class ClaimResultSynchronizer : BaseClaimInspectionSynchronizer<ClaimResult> {

        private static readonly string[] _ignoreFields = ["BulkId", "ClaimId", "FormId", "StartDate"];

        protected override string[] IgnoreFields => _ignoreFields;

        public ClaimResultSynchronizer(IClaimsService claimsService) : base(claimsService) { }
    }
}
