/*
 * Work code definition stored in SQLite, with its Id held in the "Code" column and exposed again
 * as the read-only Code alias. JSON deserialization uses the internal constructor, which maps the
 * code parameter onto Id.
 */
using Lightning.MAUI.Core.Shared.Models.TimeNotesExpenses;
using Newtonsoft.Json;
using SQLite;

namespace Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;

public sealed class WorkCode : Lightning.MAUI.Core.Shared.Models.TimeNotesExpenses.WorkCode, ISharedModel<string>, IReadOnlyModel
{
    public const int MAX_PRECISION_QUANTITY = 0;
    public const int MAX_PRECISION_HOURLY = 1;
    public const int MAX_PRECISION_AMOUNT = 2;

    [JsonConstructor]
    internal WorkCode(
        string code,
        string description,
        WorkCodeType workCodeType,
        bool isDescriptionRequired,
        decimal minimumValue,
        decimal maximumValue,
        string transactionType)
    {
        Id = code;
        Description = description;
        WorkCodeType = workCodeType;
        IsDescriptionRequired = isDescriptionRequired;
        MinimumValue = minimumValue;
        MaximumValue = maximumValue;
        TransactionType = transactionType;
    }

    public WorkCode()
    {
    }

    /// <summary>
    /// Maps to the "Code" column in SQLite; the setter only forwards to the base property.
    /// </summary>
    [PrimaryKey]
    [Column("Code")]
    public override string Id
    {
        get => base.Id;
        set
        {
            base.Id = value;
        }
    }

    /// <summary>
    /// Alias for Id, excluded from the table and from JSON so the code is stored and serialized
    /// only once.
    /// </summary>
    [SQLite.Ignore]
    [JsonIgnore]
    public string Code
    {
        get => Id;
    }
}
