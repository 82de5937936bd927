/*
 * Expandable group of content inventory entries for grouped-list display. The group itself is the
 * collection and starts empty. Items built from the log are kept privately and copied in when
 * IsExpanded turns true, then removed when it turns false. It also turns the log's submission time
 * into a local-time string and exposes a chevron icon name that follows the expanded state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Lightning.MAUI.Core.Services.Models.Reporting;

namespace Lightning.MAUI.Core.Model
{
	public class ContentInventoryLogGroup : ObservableCollection<ContentInventoryLogGroupItem>, INotifyPropertyChanged
	{
		private List<ContentInventoryLogGroupItem> _localItems;
		private bool _isExpanded;
		public ContentInventoryLogGroup() { }
		public ContentInventoryLogGroup(ContentInventoryLog contentInventoryData)
		{
			SubmissionDateTime = LocalDateTimeAndTimeZoneString(contentInventoryData.SubmissionDateTime);
			Description = contentInventoryData.ViewModelDescription;
			// Each log entry is wrapped once here; the same instances are added and removed on
			// every expand and collapse.
			_localItems = contentInventoryData.ContentInventories.Select(item => new ContentInventoryLogGroupItem(item)).ToList();
		}
		public string Description { get; set; }
		public string SubmissionDateTime { get; set; }
		/// <summary>
		/// True for zero or one entry.
		/// </summary>
		public bool IsSingleItem => _localItems.Count <= 1;

		public bool IsExpanded
		{
			get => _isExpanded;

			set
			{
				SetProperty(ref _isExpanded, value);
				if (_isExpanded)
				{
					// Edits go to the inner Items list, which raises no per-item collection
					// events.
					_localItems.ForEach(Items.Add);
				}
				else
				{
					_localItems.ForEach(item => Items.Remove(item));
				}
				// A single Reset then tells bindings to reload the whole group after the bulk add
				// or remove.
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
				OnPropertyChanged(new PropertyChangedEventArgs("ExpandIcon"));
			}
		}

		public string ExpandIcon => IsExpanded ? "down_chevron_grey" : "right_chevron_grey";

		protected bool SetProperty<T>(ref T backingStore, T value,
			[CallerMemberName] string propertyName = "",
			Action onChanged = null)
		{
			if (EqualityComparer<T>.Default.Equals(backingStore, value))
				return false;

			backingStore = value;
			onChanged?.Invoke();
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
			return true;
		}

		private static string LocalDateTimeAndTimeZoneString(string submissionDateTime)
		{
			// Expects day/month/year with a 12-hour clock and an AM/PM designator, read with the
			// current culture. Any other shape, or a null input, gives an empty string.
			if (DateTime.TryParseExact(submissionDateTime, "dd/MM/yyyy hh:mmtt", System.Globalization.CultureInfo.CurrentCulture,
				System.Globalization.DateTimeStyles.None, out DateTime dt))
			{
				// The parsed value has Kind Unspecified, which ToLocalTime treats as UTC. The
				// result's Kind is Local, so the string ends with " Local" after the culture's
				// short date and time ("g").
				var localDateTime = dt.ToLocalTime();
				var kind = localDateTime.Kind;
				var localTimeString = localDateTime.ToString("g");
				return $"{localTimeString} {kind}";
			}
			return string.Empty;
		}
	}

	public class ContentInventoryLogGroupItem
	{
		public ContentInventoryLogGroupItem(ContentInventoryLogItem contentInventory)
		{
			ItemName = contentInventory.ItemName;
			Quantity = contentInventory.Quantity;
			LocationByRoom = contentInventory.LocationByRoom;
			ContentInventoryDataId = contentInventory.ContentInventoryDataId;
			ItemNumber = contentInventory.ViewModelItemNumber;
		}

		public string ItemName { get; set; }
		public int Quantity { get; set; }
		public string LocationByRoom { get; set; }
		public Guid ContentInventoryDataId { get; set; }
		public int ItemNumber { get; set; }
		public string Description => $"({Quantity}) ({LocationByRoom})";
	}
}
