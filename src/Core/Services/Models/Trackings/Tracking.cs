/*
 * Tracking record stored in SQLite, given a new Guid Id on construction, with an elapsed tick
 * count computed from Start and End.
 */
using Lightning.MAUI.Core.Shared.Interfaces;
using Lightning.MAUI.Core.Shared.Models.Trackings;
using SQLite;
using System;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Services.Models.Trackings;

public sealed class Tracking : Lightning.MAUI.Core.Shared.Models.Trackings.Tracking, ITrackingModel
{
    public Tracking()
    {
        Id = Guid.NewGuid();
    }

    [Ignore]
    [JsonIgnore]
    public long TickRange
    {
        // Uses the current UTC time when End is unset; a Start one minute before gives 600,000,000
        // ticks.
        get => (End.HasValue ? End.Value.Ticks : DateTime.UtcNow.Ticks) - Start.Ticks;
    }

    [PrimaryKey]
    public override Guid? Id { get; set; }

    public override string ToString()
    {
        return $"(Id: {Id}, TrackingTypeId: {TrackingTypeId})";
    }
}
