// Stand-in for Microsoft.Maui.Controls.Maps.Pin, PinType and PinClickedEventArgs.
namespace Microsoft.Maui.Controls.Maps;

/// <summary>
/// The kind of place a pin marks.
/// </summary>
public enum PinType
{
	Generic,
	Place,
	SavedPin,
	SearchResult
}

/// <summary>
/// A marker on the map.
/// </summary>
public class Pin : Element
{
	public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), default(string));
	public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), default(string));
	public static readonly BindableProperty LocationProperty = BindableProperty.Create(nameof(Location), typeof(Location), typeof(Pin), default(Location));
	public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);

	public string Label
	{
		get => (string)GetValue(LabelProperty);
		set => SetValue(LabelProperty, value);
	}

	public string Address
	{
		get => (string)GetValue(AddressProperty);
		set => SetValue(AddressProperty, value);
	}

	public Location Location
	{
		get => (Location)GetValue(LocationProperty);
		set => SetValue(LocationProperty, value);
	}

	public PinType Type
	{
		get => (PinType)GetValue(TypeProperty);
		set => SetValue(TypeProperty, value);
	}

	public event EventHandler<PinClickedEventArgs>? MarkerClicked;

	/// <summary>
	/// Called by the handler when the user taps the marker; true when the info window should hide.
	/// </summary>
	public bool SendMarkerClick()
	{
		var args = new PinClickedEventArgs();
		MarkerClicked?.Invoke(this, args);
		return args.HideInfoWindow;
	}
}

public class PinClickedEventArgs : EventArgs
{
	public bool HideInfoWindow { get; set; }
}
