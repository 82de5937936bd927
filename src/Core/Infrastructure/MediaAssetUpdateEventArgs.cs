using System;
using Lightning.MAUI.Core.Services.Enums;

namespace Lightning.MAUI.Core.Infrastructure;

public sealed class MediaAssetUpdateEventArgs
{
    public readonly Guid Id;
    public readonly MediaLoadingStatus LoadingStatus;
    public readonly bool ReloadAsset;

    /// <summary>
    /// The parameter names differ from the fields they fill. Without extra arguments the status is
    /// NotLoaded and ReloadAsset is false.
    /// </summary>
    public MediaAssetUpdateEventArgs(Guid assetId, MediaLoadingStatus status = MediaLoadingStatus.NotLoaded, bool shouldReload = false)
    {
        Id = assetId;
        LoadingStatus = status;
        ReloadAsset = shouldReload;
    }
}
