/*
 * Declares a calculator that returns the completeness status of one claim form input node; both
 * optional flags default to false.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Services;
public interface IInputCompletenessCalculatorService
{
    ClaimInputCompletenessStatus GetComplenessStatusForNode(ClaimFormInput input, bool requreAtLeastOneChild = false, bool isCheckingForm = false);
}
