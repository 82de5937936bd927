// Stand-in for Microsoft.Maui.Controls.Maps.Map, MapClickedEventArgs and Microsoft.Maui.Maps.Handlers.MapHandler.
using System.Collections.ObjectModel;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Maps;

namespace Microsoft.Maui.Controls.Maps
{
	/// <summary>
	/// A map view with pins. A platform handler draws it and reports taps through Clicked.
	/// </summary>
	public class Map : View
	{
		public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);
		public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

		public MapType MapType
		{
			get => (MapType)GetValue(MapTypeProperty);
			set => SetValue(MapTypeProperty, value);
		}

		public bool IsShowingUser
		{
			get => (bool)GetValue(IsShowingUserProperty);
			set => SetValue(IsShowingUserProperty, value);
		}

		public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

		/// <summary>
		/// The region shown, set by the last MoveToRegion.
		/// </summary>
		public MapSpan? VisibleRegion { get; private set; }

		public event EventHandler<MapClickedEventArgs>? MapClicked;

		public void MoveToRegion(MapSpan mapSpan)
		{
			VisibleRegion = mapSpan;
			OnPropertyChanged(nameof(VisibleRegion));
		}

		/// <summary>
		/// Called by the handler when the user taps the map.
		/// </summary>
		public void Clicked(Location position) => MapClicked?.Invoke(this, new MapClickedEventArgs(position));
	}

	public class MapClickedEventArgs(Location location) : EventArgs
	{
		public Location Location { get; } = location;
	}
}

namespace Microsoft.Maui.Maps.Handlers
{
	/// <summary>
	/// The handler of Map. Like MAUI's own handlers on plain .NET, it has no platform view to create.
	/// </summary>
	public class MapHandler : ViewHandler<Microsoft.Maui.Controls.Maps.Map, object>
	{
		public static IPropertyMapper<Microsoft.Maui.Controls.Maps.Map, MapHandler> Mapper = new PropertyMapper<Microsoft.Maui.Controls.Maps.Map, MapHandler>(ViewMapper);
		public static CommandMapper<Microsoft.Maui.Controls.Maps.Map, MapHandler> CommandMapper = new(ViewCommandMapper);

		public MapHandler() : base(Mapper, CommandMapper) { }

		public MapHandler(IPropertyMapper? mapper, CommandMapper? commandMapper) : base(mapper ?? Mapper, commandMapper ?? CommandMapper) { }

		protected override object CreatePlatformView() => throw new NotImplementedException();
	}
}
