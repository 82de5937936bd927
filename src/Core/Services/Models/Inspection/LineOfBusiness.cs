/*
 * Maps the stored line-of-business row. Setting LobCode also parses it into Code. Code is neither
 * stored nor serialized, so it is rebuilt whenever LobCode is set while a row is read.
 */
using Lightning.MAUI.Core.Services.Extensions;
using Lightning.MAUI.Core.Shared.Enums;
using Newtonsoft.Json;
using SQLite;

namespace Lightning.MAUI.Core.Services.Models.Inspection;

/// <summary>
/// Line of business; Code follows LobCode. Read from the server only.
/// </summary>
public sealed class LineOfBusiness : Lightning.MAUI.Core.Shared.Models.Inspection.LineOfBusiness, ISharedModel<Guid?>, IReadOnlyModel
{
    [PrimaryKey]
    public override Guid? Id { get; set; }

    public override string? LobCode
    {
        get => base.LobCode;
        set
        {
            // Assigning the same value again skips the parse, so Code keeps its current value.
            if (base.LobCode != value)
            {
                base.LobCode = value;
                Code = value.ToEnumValue<LineOfBusinessCode>();
            }
        }
    }

    [JsonIgnore]
    [Ignore]
    public LineOfBusinessCode Code { get; private set; }
}
