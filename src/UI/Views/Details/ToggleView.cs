/*
 * A detail row pairing a title with a switch whose state is kept in step with the two-way
 * IsToggled bindable property.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Resources.Styles;

namespace Lightning.MAUI.UI.Views.Details;

public class ToggleView : BaseClaimDetailView
{
    public ToggleView()
    {
        try
        {
            this.AddWithSpan(TitleLabel, 0, 1, 1, 2);

            _switch = new Switch {Style = MainStyles.Switch};
            _switch.Toggled += OnToggled;

            this.Add(_switch, 3, 0);
        }
        catch (Exception exception)
        {
            Logger.LogException(nameof(BaseClaimDetailView), "Exception", exception, ".ctor");
        }
    }

    public Style SwitchStyle
    {
        set => _switch.Style = value;
    }

    public bool IsToggled
    {
        get => (bool)GetValue(IsToggledProperty);
        set => SetValue(IsToggledProperty, value);
    }

    private readonly Switch _switch;

    /// <summary>
    /// Defaults to false and binds two-way by default, so toggles from the switch flow back to a
    /// bound view model.
    /// </summary>
    public static BindableProperty IsToggledProperty = BindableProperty.Create(
        nameof(IsToggledProperty),
        typeof(bool),
        typeof(ToggleView),
        false,
        BindingMode.TwoWay);

    ~ToggleView()
    {
        _switch.Toggled -= OnToggled;
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // The inequality check stops the loop: a user toggle sets IsToggled, which lands here with
        // equal values and is not written back to the switch.
        if (propertyName == IsToggledProperty.PropertyName && _switch.IsToggled != IsToggled)
            _switch.IsToggled = IsToggled;

        // Copies the view's AutomationId to the switch only when the switch has none of its own.
        if (propertyName == nameof(AutomationId) && string.IsNullOrEmpty(_switch.AutomationId))
            _switch.AutomationId = AutomationId;
    }

    private void OnToggled(object sender, ToggledEventArgs e)
    {
        IsToggled = e.Value;
    }
}
