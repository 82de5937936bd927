/*
 * A report row whose three-state checkbox image follows the inherited Status string. Each Status
 * change, plus one call in the constructor, classifies the status with IsComplete and
 * IsInProgress. That result picks the image, shows the disclosure icon only for complete or
 * in-progress rows, and attaches an empty row-wide tap recognizer only when neither applies.
 * Tapping the checkbox cell runs ToggleCommand, which is copied onto its recognizer whenever the
 * property changes.
 */
using FFImageLoading.Maui;
using Lightning.MAUI.UI.Extensions;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Lightning.MAUI.UI.Views.Reports;

public sealed class CheckView : BaseValueView
{
    public static readonly BindableProperty ToggleCommandProperty =
        BindableProperty.Create(nameof(ToggleCommand), typeof(ICommand), typeof(CheckView));

    /// <summary>
    /// This is not bindable. It is read only when ToggleCommand changes, so it must be set first.
    /// </summary>
    public object ToggleCommandParameter { get; set; }

    public ICommand ToggleCommand
    {
        get => (ICommand)GetValue(ToggleCommandProperty);
        set => SetValue(ToggleCommandProperty, value);
    }

    /// <summary>
    /// Has no command of its own. It is attached to the whole row only while the status is neither
    /// complete nor in progress.
    /// </summary>
    private readonly TapGestureRecognizer _EmptyTap;

    private readonly TapGestureRecognizer _ToggleStatusTap;

    private readonly Image _CheckboxImage;

    public CheckView()
    {
        _EmptyTap = new TapGestureRecognizer();
        _ToggleStatusTap = new TapGestureRecognizer();

        _CheckboxImage = new Image
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 22,
            HeightRequest = 22,
            Margin = new Thickness(0, 0, 10, 0)
        };

        this.Add(new ContentView
            {
                Padding = new Thickness(-4, 0, 12, 0),
                Content = _CheckboxImage, GestureRecognizers = { _ToggleStatusTap }
            },
            0, 0
        );

        // Gives the initial empty Status an image and recognizer state before any change arrives.
        // EditImage is non-null here because the base parameterless constructor builds it.
        StatusChanged();
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = default)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == StatusProperty.PropertyName) StatusChanged();

        if (propertyName == ToggleCommandProperty.PropertyName)
        {
            _ToggleStatusTap.Command = ToggleCommand;
            _ToggleStatusTap.CommandParameter = ToggleCommandParameter;
        }
    }

    private void StatusChanged()
    {
        var isComplete = Status.IsComplete();
        var isInProgress = Status.IsInProgress();

        UpdateGestureRecognizers(isComplete, isInProgress);
        UpdateCheckboxImage(isComplete, isInProgress);

        EditImage.IsVisible = isComplete || isInProgress;
    }

    private void UpdateGestureRecognizers(bool isComplete, bool isInProgress)
    {
        if (isComplete || isInProgress)
        {
            // StatusChanged runs on every change, so the Contains checks stop the recognizer from
            // being added twice or removed when it is absent.
            if (GestureRecognizers.Contains(_EmptyTap)) GestureRecognizers.Remove(_EmptyTap);
        }
        else
        {
            if (!GestureRecognizers.Contains(_EmptyTap)) GestureRecognizers.Add(_EmptyTap);
        }
    }

    private void UpdateCheckboxImage(bool isComplete, bool isInProgress)
    {
        // Complete takes priority if both checks are true. For example, a complete status gives
        // "multi_select_checked", and a status that is neither gives "multi_select_unchecked".
        _CheckboxImage.Source = isComplete
            ? "multi_select_checked"
            : isInProgress
                ? "multi_select_partially_checked"
                : "multi_select_unchecked";
    }
}
