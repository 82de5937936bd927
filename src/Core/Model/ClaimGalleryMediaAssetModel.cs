using CommunityToolkit.Mvvm.ComponentModel;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Plugins.LocalStorage;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Enums;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Shared.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Lightning.MAUI.Core.Model
{
	/// <summary>
	/// Represents an asset to be displayed on the gallery view for a claim.
	/// </summary>
	public partial class ClaimGalleryMediaAssetModel : ObservableObject
	{
		private readonly IEncryptionKeyProvider _EncryptionKeyProvider;
		private readonly ILocalStorageService _LocalStorageService;
		private MediaAsset _MediaAsset;
		private byte[] _thumbnailData;
		private MediaLoadingStatus _loadingStatus = MediaLoadingStatus.Loading;

		/// <summary>
		/// Initializes a new instance of the <see cref="ClaimGalleryMediaAssetModel"/> class.
		/// </summary>
		public ClaimGalleryMediaAssetModel()
		{
			// The constructor takes no parameters, so both services come from the app container.
			// GetService returns null for a type that is not registered.
			_LocalStorageService = App.ServiceProvider.GetService<ILocalStorageService>();
			_EncryptionKeyProvider = App.ServiceProvider.GetService<IEncryptionKeyProvider>();
		}

		[ObservableProperty]
		private Boolean _CanShowOrder;

		/// <summary>
		/// Gets the order of the asset within the gallery.
		/// </summary>
		public String Orders
		{
			get
			{
				// Shows the baseline order and then the current order. For example, OriginalOrder
				// 3 and Order 5 give "3->5".
				return $"{OriginalOrder}->{Order}";
			}
		}

		/// <summary>
		/// Gets or sets the type of the claim gallery item.
		/// </summary>
		public ClaimGalleryItemType ItemType { get; set; }

		/// <summary>
		/// Gets or sets the media asset.
		/// </summary>
		public MediaAsset MediaAsset
		{
			get
			{
				return this._MediaAsset;
			}

			set
			{
				if (SetProperty(ref _MediaAsset, value))
				{
					_thumbnailData = null;
					// Assigning a different asset resets both the order and the baseline to that
					// asset's order, or to 0 when the asset is null. IsOrderChanged then reads
					// false.
					Order = _MediaAsset?.Order ?? 0;
					OriginalOrder = Order;
					OnPropertyChanged(nameof(Orders));
					OnPropertyChanged(nameof(LoadingStatus));
					OnPropertyChanged(nameof(MediaAssetThumbnailData));
				}
			}
		}
		/// <summary>
		/// Gets the media asset thumbnail bytes.
		/// </summary>
		public byte[] MediaAssetThumbnailData
		{
			get
			{
				// The decrypted bytes are cached once they load. While they are null, each read
				// tries storage again and sets LoadingStatus to Loaded or NotAvailable.
				if (_thumbnailData == null)
				{
					if (MediaAsset != null && !String.IsNullOrEmpty(MediaAsset.ThumbnailFilename))
					{
						try
						{
							var blob = _LocalStorageService.GetData(MediaAsset.ThumbnailFilename);
							if (blob != null)
							{
								var key = _EncryptionKeyProvider.KeyPair;
								_thumbnailData = CryptoHelper.DecryptData(blob, key.Key, key.IV);
							}
						}
						catch
						{
							// Any storage or decryption error is treated as having no thumbnail,
							// so the exception does not reach the binding.
							_thumbnailData = null;
						}
					}
				LoadingStatus = (_thumbnailData == null) ? MediaLoadingStatus.NotAvailable : MediaLoadingStatus.Loaded;
				}
				return this._thumbnailData;
		}
	}

		/// <summary>
		/// Gets or sets the order of the asset within the gallery.
		/// </summary>
		[ObservableProperty]
		private Int32 _Order;


		/// <summary>
		/// Gets a value indicating whether the order of the asset has changed.
		/// </summary>
		public Boolean IsOrderChanged
		{
			get
			{
				return OriginalOrder != Order;
			}
		}

		/// <summary>
		/// Gets or sets the original order.
		/// </summary>
		[ObservableProperty]
		private Int32 _OriginalOrder;

		/// <summary>
		/// Gets or sets the loading status of the items thumbnail
		/// </summary>
		public MediaLoadingStatus LoadingStatus
		{
			get
			{
				return this._loadingStatus;
			}

			set
			{
				if (SetProperty(ref _loadingStatus, value))
				{
					// Raising this change makes the binding read the thumbnail again. That read
					// sets the same status, SetProperty returns false, and the loop stops.
					if(value != MediaLoadingStatus.Loading)
					{
						OnPropertyChanged(nameof(MediaAssetThumbnailData));
					}
				}
			}

		}

		/// <summary>
		/// Updates the asset order.
		/// </summary>
		public void UpdateAssetOrder()
		{
			// Makes the current order the new baseline and writes it back to the asset, which is
			// marked Updated. MediaAsset must not be null.
			OriginalOrder = Order;
			MediaAsset.Order = Order;
			MediaAsset.TrySetStatus(MediaMetaStatus.Updated);
			OnPropertyChanged(nameof(Orders));
		}

		/// <summary>
		/// Updates the media asset being referenced.
		/// </summary>
		/// <param name="newAsset">New asset.</param>
		public void UpdateMediaAsset(MediaAsset newAsset)
		{
			// This skips the MediaAsset setter, so Order and OriginalOrder keep their current
			// values. The cached thumbnail bytes are also kept.
			_MediaAsset = newAsset;
			OnPropertyChanged(nameof(MediaAsset));
			OnPropertyChanged(nameof(Orders));
			OnPropertyChanged(nameof(LoadingStatus));
			OnPropertyChanged(nameof(MediaAssetThumbnailData));
		}

		/// <summary>
		/// Returns a <see cref="String"/> that represents the current <see cref="ClaimGalleryMediaAssetModel"/>.
		/// </summary>
		/// <returns>A <see cref="String"/> that represents the current <see cref="ClaimGalleryMediaAssetModel"/>.</returns>
		public override String ToString()
		{
			return $"{MediaAsset.Name}|{MediaAsset.Id}|{Order}|{OriginalOrder}";
		}
	}
}
