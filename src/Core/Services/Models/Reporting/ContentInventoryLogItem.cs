/*
 * One line of a content inventory log, stored in SQLite by its own Id, which JSON leaves out.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace Lightning.MAUI.Core.Services.Models.Reporting;

/// <summary>
/// Represents an Item in a ContentInventoryLog
/// </summary>
public class ContentInventoryLogItem
{
    [JsonIgnore]
    [PrimaryKey]
    public Guid Id { get; set; }

    public string ItemName { get; set; }
    
    public int Quantity { get; set; }

    public string LocationByRoom { get; set; }

    [JsonIgnore]
    public Guid ContentInventoryDataId { get; set; }

    [JsonIgnore]
    [Ignore]
    public string ViewModelDescription => $"({Quantity}) ({LocationByRoom})";

    [JsonIgnore]
    [Ignore]
    public int ViewModelItemNumber { get; set; }
}
