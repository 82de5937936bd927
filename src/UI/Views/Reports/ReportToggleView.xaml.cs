/*
 * Code-behind for a StackLayout whose XAML, loaded by InitializeComponent, can bind to four
 * bindable properties: toggle state, whether the toggle is enabled, description text and
 * error-image visibility. Each CLR property only wraps GetValue/SetValue, so bindings and code
 * share one stored value.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lightning.MAUI.UI.Views.Reports;

public sealed partial class ReportToggleView : StackLayout
{
	/// <summary>
	/// The three bool properties default to false and are TwoWay, so a change made inside the view
	/// writes back to the bound source.
	/// </summary>
	public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(ReportToggleView), default, BindingMode.TwoWay);
	public static readonly BindableProperty IsToggleEnabledProperty = BindableProperty.Create(nameof(IsToggleEnabled), typeof(bool), typeof(ReportToggleView), default, BindingMode.TwoWay);
	/// <summary>
	/// Description is OneWay, so it only flows from source to view.
	/// </summary>
	public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(ReportToggleView), default, BindingMode.OneWay);
    public static readonly BindableProperty IsErrorImageVisibleProperty = BindableProperty.Create(nameof(IsErrorImageVisible), typeof(bool), typeof(ReportToggleView), default, BindingMode.TwoWay);

    public ReportToggleView()
	{
		InitializeComponent();
	}

	public bool IsToggled
	{
		get => (bool)GetValue(IsToggledProperty);
		set => SetValue(IsToggledProperty, value);
	}

	public bool IsToggleEnabled
	{
		get => (bool)GetValue(IsToggleEnabledProperty);
		set => SetValue(IsToggleEnabledProperty, value);
	}

	public string Description
	{
		get => (string)GetValue(DescriptionProperty);
		set => SetValue(DescriptionProperty, value);
	}

    public bool IsErrorImageVisible
    {
        get => (bool)GetValue(IsErrorImageVisibleProperty);
        set => SetValue(IsErrorImageVisibleProperty, value);
    }
}
