using SQLite;

namespace Lightning.MAUI.Core.Services.Models.Inspection;

/// <summary>
/// Group of form options. Read from the server only.
/// </summary>
public sealed class FormOptionType : Lightning.MAUI.Core.Shared.Models.Inspection.FormOptionType, ISharedModel<Guid?>, IReadOnlyModel
{
    [PrimaryKey]
    public override Guid? Id { get; set; }
}
