/*
 * Tracking note stored in SQLite; each new instance gets a fresh Guid Id, and ToString prints the
 * Id with TrackingTypeId.
 */
using Lightning.MAUI.Core.Shared.Interfaces;
using Lightning.MAUI.Core.Shared.Models.Trackings;
using SQLite;
using System;

namespace Lightning.MAUI.Core.Services.Models.Trackings;

public sealed class TrackingNote : Lightning.MAUI.Core.Shared.Models.Trackings.TrackingNote, ITrackingModel
{
    public TrackingNote()
    {
        Id = Guid.NewGuid();
    }

    [PrimaryKey]
    public override Guid? Id { get; set; }

    public override string ToString()
    {
        return $"(Id: {Id}, TrackingTypeId: {TrackingTypeId})";
    }
}
