using Lightning.MAUI.Core.Services.Enums;
using Lightning.MAUI.Core.Services.Extensions;
using Newtonsoft.Json;
using SQLite;

namespace Lightning.MAUI.Core.Services.Models.Inspection;

/// <summary>
/// Form; NameCode follows Name. Read from the server only.
/// </summary>
public sealed class Form : Lightning.MAUI.Core.Shared.Models.Inspection.Form, ISharedModel<Guid?>, IReadOnlyModel
{
    [PrimaryKey]
    public override Guid? Id { get; set; }

    public override string? Name
    {
        get => base.Name;
        set
        {
            if (base.Name != value)
            {
                base.Name = value;
                NameCode = value.ToEnumValue<FormNameCode>();
            }
        }
    }

    [JsonIgnore]
    [Ignore]
    public FormNameCode NameCode { get; private set; }

    /// <summary>
    /// Only report forms are listed: the On Demand Report for ODA service types, the Scope,
    /// Property and Liability reports for the others.
    /// </summary>
    public bool ShouldDisplay(bool isOdaServiceType)
    {
        return isOdaServiceType
            ? NameCode == FormNameCode.Demand
            : NameCode is FormNameCode.Scope or FormNameCode.Property or FormNameCode.Liability;
    }
}
