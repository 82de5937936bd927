/*
 * A header view for the claim gallery filter shows an icon, a title and an action button whose
 * caption switches between reorder and done. Five bindable properties hold the state. An override
 * of OnPropertyChanged copies each changed value onto the matching named element in the XAML, so
 * callers set properties and never touch the elements directly.
 */
using System.Windows.Input;
using Lightning.MAUI.Resources;

namespace Lightning.MAUI.UI.Views.Gallery;

public sealed partial class ClaimGalleryFilterView
{
    public static readonly BindableProperty IconUrlProperty = BindableProperty.Create(
        nameof(IconUrl),
        typeof(string),
        typeof(ClaimGalleryFilterView),
        string.Empty);

    public static readonly BindableProperty TitleProperty = BindableProperty.Create(
        nameof(Title),
        typeof(string),
        typeof(ClaimGalleryFilterView),
        string.Empty);

    public static readonly BindableProperty CanReorderProperty = BindableProperty.Create(
        nameof(CanReorder),
        typeof(bool),
        typeof(ClaimGalleryFilterView),
        false);

    public static readonly BindableProperty IsReorderingProperty = BindableProperty.Create(
        nameof(IsReordering),
        typeof(bool),
        typeof(ClaimGalleryFilterView),
        false);

    public static readonly BindableProperty ActionCommandProperty = BindableProperty.Create(
        nameof(ActionCommand),
        typeof(ICommand),
        typeof(ClaimGalleryFilterView),
        default(ICommand));

    /// <summary>
    /// Each branch compares against one property name and returns, so at most one element update
    /// runs per change.
    /// </summary>
    protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // The named element fields are assigned by InitializeComponent, so this guard skips
        // changes raised before the elements exist.
        if (propertyName == IconUrlProperty.PropertyName && _Image is not null)
        {
            _Image.Source = IconUrl;

            return;
        }

        if (propertyName == TitleProperty.PropertyName && _Title is not null)
        {
            _Title.Text = Title;

            return;
        }

        if (propertyName == IsReorderingProperty.PropertyName && _ImageChevron is not null)
        {
            // ActionTitle is computed and has no bindable property of its own, so its change is
            // raised here to make bindings re-read it. That nested call re-enters this override
            // with "ActionTitle", which matches no branch.
            OnPropertyChanged(nameof(ActionTitle));

            _ImageChevron.IsVisible = !IsReordering;

            return;
        }

        if (propertyName == ActionCommandProperty.PropertyName && _ActionButton is not null)
        {
            _ActionButton.Command = ActionCommand;

            return;
        }
    }

    public string IconUrl
    {
        get => (string)GetValue(IconUrlProperty);
        set => SetValue(IconUrlProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public bool CanReorder
    {
        get => (bool)GetValue(CanReorderProperty);
        set => SetValue(CanReorderProperty, value);
    }

    public bool IsReordering
    {
        get => (bool)GetValue(IsReorderingProperty);
        set => SetValue(IsReorderingProperty, value);
    }

    public ICommand ActionCommand
    {
        get => (ICommand)GetValue(ActionCommandProperty);
        set => SetValue(ActionCommandProperty, value);
    }

    /// <summary>
    /// For example, IsReordering true gives the ClaimGalleryDone text and hides the chevron; false
    /// gives ClaimGalleryReorder and shows it.
    /// </summary>
    public string ActionTitle => this.IsReordering ? AppResources.ClaimGalleryDone : AppResources.ClaimGalleryReorder;

    public ClaimGalleryFilterView()
    {
        InitializeComponent();
    }
}
