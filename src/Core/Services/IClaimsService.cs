/*
 * Claims contract that raises property changed and changing notifications. It loads and queries
 * claims, tracks one selected claim and its status, and reports updates through events. Lookups
 * return ServiceResult wrappers, except GetClaimByUniqueId, which returns a nullable Claim.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Shared;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services;

public interface IClaimsService : 
    INotifyPropertyChanged,
    INotifyPropertyChanging
{
    bool IsFirstSubmit { get; set; }

    ClaimUpdateState UpdateState { get; }

    event EventHandler<BaseClaimPayload> UpdateReceived;

    Claim SelectedClaim { get; set; }

    ClaimStatusId SelectedClaimStatus { get; }

    event EventHandler<ClaimChangedEventArgs> SelectedClaimUpdated;

    /// <summary>
    /// force is a required argument, so each caller decides whether to force the update.
    /// </summary>
    Task<ServiceResult<IList<Claim>>> UpdateClaims(bool force);

    void SetSelectedClaimStatus(ClaimStatusId statusId);

    Task UpdatedApplied();

    /// <summary>
    /// changedValues defaults to All.
    /// </summary>
    Task UpdateSelectedClaim(ClaimChangedValues changedValues = ClaimChangedValues.All);

    Task SetSelectedClaimById(Guid id);

    /// <summary>
    /// The predicate is an expression tree, not a compiled delegate, so an implementation can
    /// inspect or translate it. byServer defaults to false.
    /// </summary>
    Task<ServiceResult<IList<Claim>>> GetClaimsWhereAsync(Expression<Func<Claim, bool>> predicate, bool byServer = false);

    /// <summary>
    /// useLocal defaults to true.
    /// </summary>
    Task<ServiceResult<Claim>> GetClaim(Guid id, bool useLocal = true);

    Task<Claim?> GetClaimByUniqueId(string claimUniqueIdentifier);

    bool IsClaimReportSubmissionInProgress(Guid? claimId);
}
