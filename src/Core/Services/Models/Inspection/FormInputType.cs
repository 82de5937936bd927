using SQLite;

namespace Lightning.MAUI.Core.Services.Models.Inspection;

/// <summary>
/// Kind of form input. Read from the server only.
/// </summary>
public sealed class FormInputType : Lightning.MAUI.Core.Shared.Models.Inspection.FormInputType, ISharedModel<Guid?>, IReadOnlyModel
{
    [PrimaryKey]
    public override Guid? Id { get; set; }
}
