/*
 * Declares the synchronizer for ClaimInputResult items on BaseClaimInspectionSynchronizer. It
 * passes the claims service to the base and exposes a static list of property names through
 * IgnoreFields.
 */
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Services.Models.Inspection;
using Lightning.MAUI.Core.Shared.Enums;

namespace Lightning.MAUI.Core.Synchronizers {

    public class ClaimInputResultSynchronizer : BaseClaimInspectionSynchronizer<ClaimInputResult> {

        private static readonly string[] _ignoreFields = ["BulkId", "ClaimId", "ClaimResultId", "ClaimFormInputId", "Timestamp", "Path"];

        protected override string[] IgnoreFields => _ignoreFields;

        public ClaimInputResultSynchronizer(IClaimsService claimsService) : base(claimsService) { }
    }
}
