namespace Lightning.MAUI.Core.Services.Models.Inspection;

/// <summary>
/// A form listed for the selected claim with its completeness.
/// </summary>
public sealed class FormItem
{
    public FormItem(Form form, ClaimInputCompletenessStatus status)
    {
        Form = form;
        Status = status;
    }

    public Form Form { get; }

    public ClaimInputCompletenessStatus Status { get; }
}
