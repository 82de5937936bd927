/*
 * Converts form inputs into claim form inputs, tagging each set with a claim result id and a claim
 * id.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;
using System;
using System.Collections.Generic;

namespace Lightning.MAUI.Core.Services;

public interface IClaimFormInputCopyService
{
    IEnumerable<ClaimFormInput> ConvertFormInputsToClaimForInputs(IEnumerable<FormInput> formInputs,
            Guid claimResultId, Guid claimId);
}
