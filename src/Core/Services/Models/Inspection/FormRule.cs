namespace Lightning.MAUI.Core.Services.Models.Inspection;

/// <summary>
/// Form rule as read from the server; it is not stored.
/// </summary>
public sealed class FormRule : Lightning.MAUI.Core.Shared.Models.Inspection.FormRule, ISharedModel<Guid?>
{
}
