using SQLite;

namespace Lightning.MAUI.Core.Services.Models.Inspection;

/// <summary>
/// Option of a form input. Read from the server only.
/// </summary>
public sealed class FormOption : Lightning.MAUI.Core.Shared.Models.Inspection.FormOption, ISharedModel<Guid?>, IReadOnlyModel
{
    [PrimaryKey]
    public override Guid? Id { get; set; }
}
