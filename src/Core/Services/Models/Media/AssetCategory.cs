/*
 * Media asset category stored in SQLite, keyed by its Guid Id as the table's primary key.
 */
using Lightning.MAUI.Core.Shared.Interfaces;
using Lightning.MAUI.Core.Shared.Models.Media;
using SQLite;
using System;

namespace Lightning.MAUI.Core.Services.Models.Media;

public sealed class AssetCategory : Shared.Models.Media.AssetCategory, IMediaModel<Guid>
{
    [PrimaryKey]
    public override Guid Id { get; set; }
}
