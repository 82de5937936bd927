using SQLite;

namespace Lightning.MAUI.Core.Services.Models.Inspection;

/// <summary>
/// Form input (question) of a form. Read from the server only.
/// </summary>
public sealed class FormInput : Lightning.MAUI.Core.Shared.Models.Inspection.FormInput, ISharedModel<Guid?>, IReadOnlyModel
{
    [PrimaryKey]
    public override Guid? Id { get; set; }
}
