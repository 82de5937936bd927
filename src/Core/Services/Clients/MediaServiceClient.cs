/*
 * Wraps the media service's REST routes for media assets, asset categories and claim asset
 * categories, builds each URL from the shared base path and passes each call through
 * HandleResponse. Creates and updates flatten a MediaAsset into string form fields by serializing
 * it and reading it back as a dictionary, then attach any file bytes keyed by file name under the
 * "file" part. Listing calls build query strings by hand, repeating a parameter name once for each
 * value. Downloads use the byte-returning GET instead of a typed JSON result.
 */
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Shared.Serialization;

namespace Lightning.MAUI.Core.Services.Clients
{
    /// <summary>
    /// The media service client.
    /// </summary>
    public class MediaServiceClient : BaseClient, IMediaServiceClient
    {
        const string URL = "media/api/v1-media";

        private readonly IRestService _RestService;

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaServiceClient"/> class.
        /// </summary>
        /// <param name="restService">The rest service.</param>
        public MediaServiceClient(IRestService restService)
        {
            _RestService = restService;
        }

        /// <inheritdoc/>
        public Task<ServiceResult<List<MediaAsset>>> GetMediaAssetsAsync(bool includeContentInventoryMedia = true)
        {
            // Only a true flag adds the query, so false sends the bare ".../MediaAssets" path
            // instead of ".../MediaAssets?includeContentInventoryMedia=True".
            var additionalParams = includeContentInventoryMedia
                ? "?includeContentInventoryMedia=True"
                : string.Empty;

            return HandleResponse(
                _RestService.GetAsync<ServiceResult<List<MediaAsset>>>($"{URL}/MediaAssets{additionalParams}"));
        }

        /// <inheritdoc/>
        public Task<ServiceResult<List<MediaAsset>>> GetMediaAssetsAsync(List<string> categoryIds, bool includeContentInventoryMedia = true)
        {
            // An empty list falls back to the overload without categories, so no
            // ClaimAssetCategoryIds parameter is sent. A null list throws from Any before any
            // request is made.
            if (!categoryIds.Any())
            {
                return GetMediaAssetsAsync(includeContentInventoryMedia);
            }

            // Each id becomes its own repeated parameter: ["a","b"] gives
            // "ClaimAssetCategoryIds=a&ClaimAssetCategoryIds=b", and a single id gives
            // "ClaimAssetCategoryIds=a".
            var idParams = 1 == categoryIds.Count
                         ? $"ClaimAssetCategoryIds={categoryIds[0]}"
                         : $"ClaimAssetCategoryIds={string.Join("&ClaimAssetCategoryIds=", categoryIds)}";

            // The flag is joined to the ids with "&" because the "?" is added only when the final
            // URL is built below.
            if(includeContentInventoryMedia)
            {
                idParams = $"{idParams}&includeContentInventoryMedia=True";
            }

            return HandleResponse(
                _RestService.GetAsync<ServiceResult<List<MediaAsset>>>($"{URL}/MediaAssets?{idParams}"));
        }

        public Task<ServiceResult<IEnumerable<Guid>>> GetInvalidMediaAssetIds(IEnumerable<Guid> allIds)
        {
            // Joining with "&id=" after a leading "id=" repeats the parameter for each id. For
            // example, g1 and g2 give "exists?id=g1&id=g2", and an empty sequence gives
            // "exists?id=" with no value.
            string queryParams = string.Join("&id=", allIds);
            return HandleResponse(
                _RestService.GetAsync<ServiceResult<IEnumerable<Guid>>>($"{URL}/MediaAssets/exists?id={queryParams}"));
        }

        /// <summary>
        /// Creates a media asset.
        /// </summary>
        /// <param name="model">The media asset model.</param>
        /// <param name="encryptedPhotoData">The encrypted photo data.</param>
        /// <param name="encryptedPhotoThumbData">The encrypted photo thumbnail data</param>
        /// <returns>The <see cref="ServiceResult{T}"/>.</returns>
        public Task<ServiceResult<MediaAsset>> CreateMediaAsset(MediaAsset model, byte[] encryptedPhotoData, byte[] encryptedPhotoThumbData = null)
        {
            var fileName = model.FileName;
            var thumbFilename = model.ThumbnailFilename;

            // The round trip through the serializer turns the model's properties into name/value
            // pairs that are sent as form fields next to the files.
            var formParams = Serializer.Deserialize<Dictionary<string, string>>(Serializer.Serialize(model));
            var fileData = new Dictionary<string, byte[]>();

            // A file is added only when its bytes are present, so when both arrays are null the
            // form is posted with no file parts.
            if (encryptedPhotoData != null)
            {
                fileData.Add(fileName, encryptedPhotoData);
            }

            // If the thumbnail name equals the photo name, Dictionary.Add throws ArgumentException
            // here because the key already exists.
            if (encryptedPhotoThumbData != null)
            {
                fileData.Add(thumbFilename, encryptedPhotoThumbData);
            }

            return HandleResponse(_RestService.PostFormMultipartFileAndFormAsync<ServiceResult<MediaAsset>>($"{URL}/MediaAssets", "file", fileData, formParams));
        }

        /// <summary>
        /// Updates the media asset.
        /// </summary>
        /// <param name="model">The media asset model.</param>
        /// <param name="encryptedPhotoData">The encrypted photo data.</param>
        /// <param name="encryptedPhotoThumbData">The encrypted photo thumbnail data</param>
        /// <returns>The <see cref="ServiceResult{T}"/>.</returns>
        public Task<ServiceResult<MediaAsset>> UpdateMediaAssetAsync(MediaAsset model, byte[] encryptedPhotoData, byte[] encryptedPhotoThumbData = null)
        {
            var fileName = model.FileName;
            var thumbFilename = model.ThumbnailFilename;

            var formParams = Serializer.Deserialize<Dictionary<string, string>>(Serializer.Serialize(model));
            var fileData = new Dictionary<string, byte[]>();

            if (encryptedPhotoData != null)
            {
                fileData.Add(fileName, encryptedPhotoData);
            }

            if (encryptedPhotoThumbData != null)
            {
                fileData.Add(thumbFilename, encryptedPhotoThumbData);
            }
            // Builds the same fields and file parts as CreateMediaAsset but sends them with PUT to
            // the same MediaAssets route.
            return HandleResponse(_RestService.PutFormMultipartFileAndFormAsync<ServiceResult<MediaAsset>>($"{URL}/MediaAssets", "file", fileData, formParams, ""));
        }

        /// <summary>
        /// Deletes a media asset.
        /// </summary>
        /// <param name="id"> The id of media asset.</param>
        /// <returns>The <see cref="ServiceResult"/>.</returns>
        public Task<ServiceResult> DeleteMediaAssetAsync(Guid id)
        {
            return HandleResponse(_RestService.DeleteAsync<ServiceResult>($"{URL}/MediaAssets/{id}"));
        }

        /// <inheritdoc/>
        public Task<ServiceResult<List<AssetCategory>>> GetAssetCategories()
        {
            return HandleResponse(_RestService.GetAsync<ServiceResult<List<AssetCategory>>>($"{URL}/AssetCategories"));
        }

        public Task<ServiceResult<MediaAsset>> UpdateMediaAssetMetaDataAsync(MediaAsset model)
        {
            var formParams = Serializer.Deserialize<Dictionary<string, string>>(Serializer.Serialize(model));
            // Sends only the flattened form fields with PUT and no file parts, so no file bytes
            // are uploaded.
            return HandleResponse(_RestService.PutFormMultipartAsync<ServiceResult<MediaAsset>>($"{URL}/MediaAssets", formParams, ""));
        }

        public Task<ServiceResult<bool>> UpdateMediaAssetsMetaDataAsync(IEnumerable<MediaAsset> items)
        {
            // Unlike the single-asset update, the batch goes as a serialized collection body to
            // "/MediaAssets/all", and the result carries a bool.
            return HandleResponse(_RestService.PutAsync<ServiceResult<bool>, IEnumerable<MediaAsset>>($"{URL}/MediaAssets/all", items));
        }

        /// <inheritdoc/>
        public Task<ServiceResult<List<ClaimAssetCategory>>> GetClaimAssetCategories(Guid claimId)
        {
            return HandleResponse(_RestService.GetAsync<ServiceResult<List<ClaimAssetCategory>>>($"{URL}/ClaimAssetCategories?ClaimId={claimId}"));
        }

        /// <inheritdoc/>
        public Task<ServiceResult<ClaimAssetCategory>> UpdateClaimAssetCategory(ClaimAssetCategory model)
        {
            // The category is sent with POST to the collection route, and the returned category is
            // read from the result.
            return HandleResponse(_RestService.PostAsync<ServiceResult<ClaimAssetCategory>, ClaimAssetCategory>($"{URL}/ClaimAssetCategories", model));
        }

        /// <summary>
        /// Deletes a ClaimAssetCategory.
        /// </summary>
        /// <param name="id">The id of ClaimAssetCategory.</param>
        /// <returns>The <see cref="ServiceResult"/>.</returns>
        public Task<ServiceResult> DeleteClaimAssetCategoryAsync(Guid id)
        {
            return HandleResponse(_RestService.DeleteAsync<ServiceResult>($"{URL}/ClaimAssetCategories/{id}"));
        }

        /// <summary>
        /// Downloads a media asset by its id.
        /// </summary>
        /// <param name="claimAssetCategoryId"> The id of media asset's claim asset category.</param>
        /// <param name="filename"> The name of media asset's file name.</param>
        /// <param name="type"> The type of media asset (Body, Thumb or Json).</param>
        /// <returns>The <see cref="ServiceResult"/>.</returns>
        public Task<ServiceResult<byte[]>> DownloadMediaAssetAsync(Guid claimAssetCategoryId, string filename, string type)
        {
            // The category id, file name and type go into the query string as given, and the reply
            // comes back as raw bytes through GetBytesAsync.
            return HandleResponse(_RestService.GetBytesAsync($"{URL}/MediaAssets/download?claimAssetCategoryId={claimAssetCategoryId}&filename={filename}&type={type}"));
        }

        public Task<ServiceResult<byte[]>> RetrieveIcon(string url, bool publicUrl = false)
        {
            // The url is used as passed, without the media base path, and publicUrl is forwarded
            // unchanged to GetBytesAsync.
            return HandleResponse(_RestService.GetBytesAsync(url, publicUrl: publicUrl));
        }
    }
}
