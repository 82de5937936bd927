/*
 * Extends DotView, built without status dot or edit icon, with a numeric entry and a "Sqft" label
 * in one horizontal row. The entry's text is bound TwoWay to SquareFeet, so typing updates the
 * property and any bound source, and setting the property updates the entry.
 */
using System.Windows.Input;

namespace Lightning.MAUI.UI.Views.Reports;

internal sealed class SquareFeetView : DotView
{
	/// <summary>
	/// Defaults to an empty string rather than null, so the entry starts blank.
	/// </summary>
	public static readonly BindableProperty SquareFeetProperty = BindableProperty.Create(nameof(SquareFeet), typeof(string), typeof(SquareFeetView), string.Empty, BindingMode.TwoWay);

	public SquareFeetView() : base(hasStatusDot: false, hasEditIcon: false)
	{
		var sqFootLabel = new Label
		{
			Text = "Sqft",
			VerticalOptions = LayoutOptions.Center
		};

		var sqFootEntry = new Entry
		{
			Keyboard = Keyboard.Numeric,
			FontSize = 14,
			HorizontalTextAlignment = TextAlignment.End,
			ReturnType = ReturnType.Done
		};

		var sqFootEntryContainer = CreateEntryContainer(widthRequest: 100);
		sqFootEntryContainer.Content = sqFootEntry;

		// Only iOS gets a fixed container height.
		if (DeviceInfo.Platform == DevicePlatform.iOS)
		{
			sqFootEntryContainer.HeightRequest = 30;
		}
		// The binding source is this view itself, not the inherited BindingContext.
		sqFootEntry.SetBinding(Entry.TextProperty, new Binding(nameof(SquareFeet), BindingMode.TwoWay, source: this));

		var sqFtItem = new StackLayout
		{
			Orientation = StackOrientation.Horizontal,
			VerticalOptions = LayoutOptions.Center,
			Padding = new Thickness(0, 0, 10, 0),
			Children =
			{
				sqFootEntryContainer,
				sqFootLabel
			}
		};
		// Placed at position (2, 0) in the base layout.
		this.Add(sqFtItem, 2, 0);
	}

	public string SquareFeet
	{
		get => (string)GetValue(SquareFeetProperty);
		set => SetValue(SquareFeetProperty, value);
	}
}
