/*
 * Computes the completeness status of a claim form input tree from the results, input types and
 * inputs held by the inspection data manager. An input with no result is NotStarted. Single-value
 * view types are judged first on their own result. Children chosen by GetCheckableChildrenForNode
 * are then checked recursively, and any child that is not Complete makes the parent InProgress.
 * When isCheckingForm is set, a MandatorySelect node instead combines its children's states.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Services;

public class InputCompletenessCalculatorService : IInputCompletenessCalculatorService
{
    /// <summary>
    /// These view types are judged by their own stored value before any children are looked at.
    /// </summary>
    private readonly HashSet<InspectionView> SingleValidate = new HashSet<InspectionView>() { InspectionView.Area, InspectionView.DateTime, InspectionView.Dimension, InspectionView.Length, InspectionView.Text, InspectionView.SingleSelect };
    private readonly IInspectionDataManagerService _InspectionDataManagerService;

    public InputCompletenessCalculatorService(IInspectionDataManagerService inspectionDataManagerService)
    {
        _InspectionDataManagerService = inspectionDataManagerService;
    }

    /// <summary>
    /// requreAtLeastOneChild is handed down through the recursion and is also turned on by
    /// MultiSelect. isCheckingForm affects only the top call, because recursive calls pass false.
    /// </summary>
    public ClaimInputCompletenessStatus GetComplenessStatusForNode(ClaimFormInput input,
        bool requreAtLeastOneChild = false, bool isCheckingForm = false)
    {
        // With no result record the input is NotStarted, whatever its children hold.
        var inputResult = _InspectionDataManagerService.ClaimInputResults.FirstOrDefault(s => s.ClaimFormInputId == input.Id);
        if (inputResult == null)
        {
            return ClaimInputCompletenessStatus.NotStarted;
        }

        ClaimInputCompletenessStatus status = ClaimInputCompletenessStatus.Complete;

        var inputType = _InspectionDataManagerService.FormInputTypes.FirstOrDefault(s => s.Id == input.FormInputTypeId);
        InspectionView viewType = inputType.ToInspectionView();
        if (SingleValidate.Contains(viewType))
        {
            // A result record with neither text nor a chosen option still counts as NotStarted.
            if (string.IsNullOrWhiteSpace(inputResult.Result) && inputResult.FormOptionId == null)
            {
                return ClaimInputCompletenessStatus.NotStarted;
            }
            if (!inputResult.Complete)
            {
                return ClaimInputCompletenessStatus.InProgress;
            }
        }



        var children = GetCheckableChildrenForNode(input, viewType).ToList();
        // Child states go into a set. {Complete} gives Complete, {NotStarted} gives NotStarted,
        // and a mix such as {Complete, NotStarted} gives InProgress. With no children the set is
        // empty and matches neither, so the result is InProgress.
        if (isCheckingForm && viewType == InspectionView.MandatorySelect)
        {
            HashSet<ClaimInputCompletenessStatus> states = new HashSet<ClaimInputCompletenessStatus>();
            foreach (var child in children)
            {
                var s = GetComplenessStatusForNode(child, requreAtLeastOneChild, false);

                states.Add(s);
            }

            if (states.SetEquals(new HashSet<ClaimInputCompletenessStatus>() { ClaimInputCompletenessStatus.Complete }))
            {
                return ClaimInputCompletenessStatus.Complete;
            }


            if (states.SetEquals(new HashSet<ClaimInputCompletenessStatus>() { ClaimInputCompletenessStatus.NotStarted }))
            {
                return ClaimInputCompletenessStatus.NotStarted;
            }
            return ClaimInputCompletenessStatus.InProgress;
        }
        switch (viewType)
        {
            case InspectionView.MultiSelectAdd:
                if (children.Count == 0)
                {
                    return ClaimInputCompletenessStatus.NotStarted;
                }
                break;

            case InspectionView.MultiSelect:
                if (children.Count == 0)
                {
                    return ClaimInputCompletenessStatus.NotStarted;
                }
                // Counts option results for this input. For example, three selected options but
                // only two child inputs under them gives 3 > 2, so the status is InProgress.
                var childrenInputResults = _InspectionDataManagerService.ClaimInputResults.Where(s => s.ClaimFormInputId == input.Id && s.FormOptionId != null);
                if (childrenInputResults.Count() > children.Count)
                {
                    return ClaimInputCompletenessStatus.InProgress;
                }
                // From here down, any MandatorySelectAdd descendant with no children reports
                // InProgress.
                requreAtLeastOneChild = true;
                break;
            case InspectionView.MandatorySelectAdd:
                if (requreAtLeastOneChild && children.Count == 0)
                {
                    return ClaimInputCompletenessStatus.InProgress;
                }
                break;

            default:
                break;
        }

        // Even a NotStarted child makes the parent InProgress, because only Complete passes.
        foreach (var child in children)
        {
            var childStatus = GetComplenessStatusForNode(child, requreAtLeastOneChild, false);
            if (childStatus != ClaimInputCompletenessStatus.Complete)
            {
                return ClaimInputCompletenessStatus.InProgress;
            }
        }
        return status;
    }

    /// <summary>
    /// Starts from direct children that are not placeholders. Select types then narrow them to
    /// children under chosen options, and other types keep all of them.
    /// </summary>
    private IEnumerable<ClaimFormInput> GetCheckableChildrenForNode(ClaimFormInput input, InspectionView viewType)
    {
        var children = _InspectionDataManagerService.ClaimFormInputs.Where(s => s.ParentFormInputId == input.Id && !s.Placeholder);

        if (viewType == InspectionView.SingleSelect)
        {
            // Id must have a value here. A result without an option adds null to the set, so
            // children with a null ParentFormOptionId also match.
            HashSet<Guid?> selectedOptionsId = new HashSet<Guid?>(_InspectionDataManagerService.ClaimInputResults.Where(s => s.ClaimFormInputId == input.Id.Value).Select(s => s.FormOptionId));
            // SingleSelect keeps at most one child, the first one under a selected option, or none
            // at all.
            var childInput = children.FirstOrDefault(s => selectedOptionsId.Contains(s.ParentFormOptionId));

            if (childInput != null)
            {
                children = new List<ClaimFormInput>() { childInput };
            }
            else
            {
                children = new List<ClaimFormInput>();
            }
        }
        else if (viewType == InspectionView.MultiSelect)
        {
            HashSet<Guid?> selectedOptionsId = new HashSet<Guid?>(_InspectionDataManagerService.ClaimInputResults.Where(s => s.ClaimFormInputId == input.Id.Value).Select(s => s.FormOptionId));
            // MultiSelect keeps every child under any selected option; the filter runs when the
            // caller enumerates it.
            children = children.Where(s => selectedOptionsId.Contains(s.ParentFormOptionId));
        }
        return children;
    }
}
