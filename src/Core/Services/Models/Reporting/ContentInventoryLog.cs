/*
 * Content inventory for one claim, stored in SQLite under ContentInventoryDataId and serialized to
 * JSON with its item list.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace Lightning.MAUI.Core.Services.Models.Reporting;

[JsonObject]
public class ContentInventoryLog
{
    public Guid ClaimId { get; set; }

    public string SubmissionDateTime { get; set; }
    /// <summary>
    /// Not a SQLite column; items are stored in their own table and carry a same-named
    /// ContentInventoryDataId.
    /// </summary>
    [Ignore]
    public List<ContentInventoryLogItem> ContentInventories { get; set; }

    [PrimaryKey]
    public Guid ContentInventoryDataId { get; set; }

    [JsonIgnore]
    [Ignore]
    public string ViewModelDescription { get; set; }
}
