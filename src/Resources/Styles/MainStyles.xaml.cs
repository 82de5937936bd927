/*
 * Builds the styles that code reads as static fields and registers them, together with two map
 * types, in this resource dictionary. The static Style fields are created through Create when the
 * class is first touched, so they exist before any instance or Application does. Each instance
 * then loads its XAML and adds those same Style objects under their field names.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Maps;

namespace Lightning.MAUI.Resources.Styles;

/// <summary>
/// The app's shared styles (MainStyles.xaml), merged into the App resources. The styles that code
/// reads in static initialisers are built here, before any Application exists, and are also
/// added to the dictionary under their names.
/// </summary>
public partial class MainStyles : ResourceDictionary
{
	#region Static styles
	public static readonly Style ExtendedEntryViewTitle = Create<Label>(
		(Label.TextColorProperty, BaseTheme.InfoGrayTextColor),
		(Label.FontSizeProperty, 12d));

	public static readonly Style ExtendedEntryViewTitleError = Create<Label>(
		(Label.TextColorProperty, BaseTheme.Tomato),
		(Label.FontSizeProperty, 12d));

	public static readonly Style ExtendedEntryView = Create<Entry>(
		(Entry.TextColorProperty, BaseTheme.ActiveText),
		(Entry.FontSizeProperty, 16d),
		(Entry.PlaceholderColorProperty, BaseTheme.InfoGrayTextColor));

	public static readonly Style ClaimDetailsInfoLabel = Create<Label>(
		(Label.TextColorProperty, BaseTheme.ActiveText),
		(Label.FontSizeProperty, 14d),
		(Label.VerticalTextAlignmentProperty, TextAlignment.Center));

	public static readonly Style NeedEditsLabel = Create<Label>(
		(Label.TextColorProperty, BaseTheme.Tomato),
		(Label.FontSizeProperty, 12d),
		(Label.VerticalTextAlignmentProperty, TextAlignment.Center));

	/// <summary>
	/// The control type is fully qualified because, inside this class, the name Switch refers to
	/// this field and not to the control.
	/// </summary>
	public static readonly Style Switch = Create<Microsoft.Maui.Controls.Switch>(
		(Microsoft.Maui.Controls.Switch.OnColorProperty, BaseTheme.AlvonexGreen));

	public static readonly Style TopInfoMessage = Create<Label>(
		(Label.TextColorProperty, BaseTheme.ActiveText),
		(Label.FontSizeProperty, 13d),
		(Label.HorizontalTextAlignmentProperty, TextAlignment.Center),
		(Label.VerticalTextAlignmentProperty, TextAlignment.Center));
	#endregion

	public MainStyles()
	{
		// InitializeComponent runs first so the XAML entries are loaded before the named styles
		// are added. ResourceDictionary.Add throws on a key that is already present, so a XAML
		// entry with one of these names would fail here.
		InitializeComponent();

		// nameof keeps each key equal to its field name, so a XAML lookup by key and code reading
		// the field get the same Style instance.
		Add(nameof(ExtendedEntryViewTitle), ExtendedEntryViewTitle);
		Add(nameof(ExtendedEntryViewTitleError), ExtendedEntryViewTitleError);
		Add(nameof(ExtendedEntryView), ExtendedEntryView);
		Add(nameof(ClaimDetailsInfoLabel), ClaimDetailsInfoLabel);
		Add(nameof(NeedEditsLabel), NeedEditsLabel);
		Add(nameof(Switch), Switch);
		Add(nameof(TopInfoMessage), TopInfoMessage);

		// The two map modes the map page switches between.
		Add("MapTypeStandard", MapType.Street);
		Add("MapTypeSatellite", MapType.Hybrid);
	}

	/// <summary>
	/// Each pair becomes one Setter, in argument order. With no pairs, the result is an empty style
	/// that still targets T.
	/// </summary>
	static Style Create<T>(params (BindableProperty Property, object Value)[] setters)
	{
		var style = new Style(typeof(T));
		foreach (var (property, value) in setters)
			style.Setters.Add(new Setter { Property = property, Value = value });
		return style;
	}
}
