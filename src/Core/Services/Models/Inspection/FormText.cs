using SQLite;

namespace Lightning.MAUI.Core.Services.Models.Inspection;

/// <summary>
/// Question text shared by form inputs. Read from the server only.
/// </summary>
public sealed class FormText : Lightning.MAUI.Core.Shared.Models.Inspection.FormText, ISharedModel<Guid?>, IReadOnlyModel
{
    [PrimaryKey]
    public override Guid? Id { get; set; }
}
