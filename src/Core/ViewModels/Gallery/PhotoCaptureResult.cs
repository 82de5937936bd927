/*
 * Pairs a capture key string with a ServiceResult holding a MediaAsset.
 */
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.ViewModels.Gallery;

public record PhotoCaptureResult(string CaptureKey, ServiceResult<MediaAsset> Result);
