using SQLite;

namespace Lightning.MAUI.Core.Services.Models.Inspection;

/// <summary>
/// Link between a form and a line of business. Read from the server only.
/// </summary>
public sealed class FormLineOfBusiness : Lightning.MAUI.Core.Shared.Models.Inspection.FormLineOfBusiness, ISharedModel<Guid?>, IReadOnlyModel
{
    [PrimaryKey]
    public override Guid? Id { get; set; }
}
