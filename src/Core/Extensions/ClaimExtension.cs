using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Resources;

namespace Lightning.MAUI.Core.Extensions;

public static class ClaimExtension
{
    /// <summary>
    /// Insured Phone Button Title depending on the line of Business
    /// </summary>
    public static string InsuredPhoneTitleByLOB(this Claim claim)
    {
        // A null claim, or any line of business other than GL or PR, gets only the call label. GL
        // and PR add a second line naming the party.
        var result = AppResources.CallButton;
        if (claim is not null)
        {
            switch (claim.LineOfBusinessCode)
            {
                case LineOfBusinessCode.GL:
                    result += "\n" + AppResources.ClaimantButton;
                    break;
                case LineOfBusinessCode.PR:
                    result += "\n" + AppResources.InsuredButton;
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Insured Section Title depending on the line of Business
    /// </summary>
    public static string InsuredSectionTitleByLOB(this Claim claim)
    {
        // Only GL maps to the claimant; every other line, including PR, maps to the insured. This
        // getter and those below throw on a null claim, unlike the button-title methods.
        return claim.LineOfBusinessCode == LineOfBusinessCode.GL
            ? AppResources.ClaimantInfoTitle
            : AppResources.InsuredInfoTitle;
    }

    /// <summary>
    /// Insured Contact Name depending on the line of Business
    /// </summary>
    public static string InsuredContactByLOB(this Claim claim)
    {
        // GL returns the claimant contact; all other lines return the insured contact.
        return claim.LineOfBusinessCode == LineOfBusinessCode.GL
            ? claim.ClaimantContact
            : claim.InsuredContact;
    }

    /// <summary>
    /// Insured Phone depending on the line of Business
    /// </summary>
    public static string InsuredPhoneByLOB(this Claim claim)
    {
        // GL returns the claimant phone; all other lines return the insured phone.
        return claim.LineOfBusinessCode == LineOfBusinessCode.GL
            ? claim.ClaimantPhoneNumber
            : claim.InsuredPhone;
    }

    /// <summary>
    /// Insured Phone Error Message depending on the line of Business
    /// </summary>
    public static string InsuredPhoneErrorByLOB(this Claim claim)
    {
        return claim.LineOfBusinessCode == LineOfBusinessCode.GL
            ? AppResources.ClaimantPhoneNotFound
            : AppResources.DialogInsuredPhoneNumberNotFoundBody;
    }

    /// <summary>
    /// Insured Email Button Title depending on the line of Business
    /// </summary>
    public static string InsuredEmailTitleByLOB(this Claim claim)
    {
        // Same rule as InsuredPhoneTitleByLOB: a second line is added only for GL and PR.
        var result = AppResources.EmailButton;
        if (claim is not null)
        {
            switch (claim.LineOfBusinessCode)
            {
                case LineOfBusinessCode.GL:
                    result += "\n" + AppResources.ClaimantButton;
                    break;
                case LineOfBusinessCode.PR:
                    result += "\n" + AppResources.InsuredButton;
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Insured Email depending on the line of Business
    /// </summary>
    public static string InsuredEmailByLOB(this Claim claim)
    {
        // GL returns the claimant email; all other lines return the insured email.
        return claim.LineOfBusinessCode == LineOfBusinessCode.GL
            ? claim.ClaimantEmail
            : claim.InsuredEmail;
    }

    /// <summary>
    /// Insured Email Error Message depending on the line of Business
    /// </summary>
    public static string InsuredEmailErrorByLOB(this Claim claim)
    {
        return claim.LineOfBusinessCode == LineOfBusinessCode.GL
            ? AppResources.ClaimantEmailNotFound
            : AppResources.DialogInsuredEmailNotFoundBody;
    }

    /// <summary>
    /// Current location address.
    /// </summary>
    /// <param name="claim">the claim</param>
    /// <param name="newLine">whether to add a carriage return</param>
    /// <returns></returns>
    public static string ClaimAddress(this Claim claim, bool newLine)
    {
        var address = string.Empty;
        if (claim is null)
        {
            // A null claim gives an empty string.
            return address;
        }

        var separator = newLine ? Environment.NewLine : " ";

        // A blank address line is skipped together with its separator.
        if (!string.IsNullOrWhiteSpace(claim.LossAddress1))
        {
            address += $"{claim.LossAddress1}{separator}";
        }

        if (!string.IsNullOrWhiteSpace(claim.LossAddress2))
        {
            address += $"{claim.LossAddress2}{separator}";
        }

        // The city line is always appended, so empty City, State and Zip still yield a comma and
        // two spaces.
        address += $"{claim.City}, {claim.State} {claim.Zip}";

        return address;
    }
}
