/*
 * State of a claim asset category; zero, the default, is New.
 */
namespace Lightning.MAUI.Core.Shared.Enums;

public enum ClaimAssetCategoryStatus
{
    New, Uploaded, Deleted
}
