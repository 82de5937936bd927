/*
 * Shows a claim header whose contact label follows the claim's line of business and whose top grid
 * row holds one image button per menu option. Setting ClaimOptions calls OnMenuItemsChanged, which
 * rebuilds the grid's columns and row-0 buttons in SortOrder order. The rebuild runs under a lock
 * shared by every instance. Changes to the column definitions trigger a handler that stretches the
 * footer across all columns.
 */
using System.Windows.Input;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Resources;
using Lightning.MAUI.UI.Converters;
using Lightning.MAUI.UI.Extensions;
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
 
namespace Lightning.MAUI.UI.Components;

public sealed partial class ContactClaimHeader : ContentView
{
    /// <summary>
    /// Static, so a rebuild in one header also blocks rebuilds in every other header.
    /// </summary>
    private static readonly object _forClaimOptionUpdates = new();

    public static readonly BindableProperty ClaimNumberProperty = BindableProperty.Create(nameof(ClaimNumber), typeof(string), typeof(ContactClaimHeader), null, BindingMode.OneWay);
    public static readonly BindableProperty ClaimProperty = BindableProperty.Create(nameof(Claim), typeof(Claim), typeof(ContactClaimHeader), null, BindingMode.OneWay);
    /// <summary>
    /// Only this property has a change callback, and it fires when the whole sequence is replaced.
    /// </summary>
    public static readonly BindableProperty ClaimOptionsProperty = BindableProperty.Create(nameof(ClaimOptions), typeof(IEnumerable<MenuItem>), typeof(ContactClaimHeader), null, BindingMode.OneWay, propertyChanged: OnMenuItemsChanged);
    public static readonly BindableProperty CommandTextProperty = BindableProperty.Create(nameof(CommandText), typeof(string), typeof(ContactClaimHeader), null, BindingMode.OneWay);
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ContactClaimHeader), null, BindingMode.OneWay);

    public string ClaimNumber
    {
        get => (string)GetValue(ClaimNumberProperty);
        set => SetValue(ClaimNumberProperty, value);
    }

    public Claim Claim
    {
        get => (Claim)GetValue(ClaimProperty);
        set => SetValue(ClaimProperty, value);
    }

    public IEnumerable<MenuItem> ClaimOptions
    {
        get => (IEnumerable<MenuItem>)GetValue(ClaimOptionsProperty);
        set => SetValue(ClaimOptionsProperty, value);
    }

    public string CommandText
    {
        get => (string)GetValue(CommandTextProperty);
        set => SetValue(CommandTextProperty, value);
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public ClaimHeaderConfiguration Configuration { get; set; }

    public ContactClaimHeader()
    {
        InitializeComponent();
        // Subscribed once here, so later column changes made by UpdateClaimOptions resize the
        // footer span.
        MenuItemsGrid.ColumnDefinitions.ItemSizeChanged += MenuItemsGrid_ColumnDefinitionsOnItemSizeChanged;
    }

    protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // Only reacts to a non-null Claim, so setting Claim back to null keeps the previous label
        // text.
        if (propertyName == ClaimProperty.PropertyName && Claim != null)
        {
            // PR claims show the insured text, while GL and any other code show the claimant text.
            contactInfoLabel.Text = Claim.LineOfBusinessCode switch
            {
                LineOfBusinessCode.GL => AppResources.ClaimantInfo,
                LineOfBusinessCode.PR => AppResources.InsuredInfo,
                _ => AppResources.ClaimantInfo
            };
        }
    }

    private void UpdateClaimOptions()
    {
        lock (_forClaimOptionUpdates)
        {
            if (ClaimOptions is null)
            {
                return;
            }

            // Sorting fixes column order: options with SortOrder 2, 0, 1 land in columns 0, 1, 2.
            var menuOptions = ClaimOptions.OrderBy(x => x.SortOrder).ToList();

            MenuItemsGrid.ColumnDefinitions.Clear();
            // Walks backwards so that RemoveAt does not shift indices still to be visited.
            // Children outside row 0 are kept.
            for (var i = MenuItemsGrid.Children.Count - 1; i >= 0; i--)
            {
                var view = MenuItemsGrid.Children[i];
                if (MenuItemsGrid.GetRow(view) == 0)
                {
                    MenuItemsGrid.Children.RemoveAt(i);
                }
            }
            var currentColumn = 0;
            foreach (var menuOption in menuOptions)
            {
                try
                {
                    // A button whose file image matches this option's icon is reused and only
                    // resized, keeping its command and bindings.
                    var button = MenuItemsGrid.FindFirstChildElement((t) => t is ImageButton button && button.Source is FileImageSource fileImageSource && fileImageSource.File.Equals(menuOption.IconImageSource, StringComparison.InvariantCulture)) as ImageButton;
                    var isNew = button is null;
                    button ??= new ImageButton { BackgroundColor = Colors.Transparent };
                    button.HeightRequest = 25;
                    button.WidthRequest = 25;
                    if (isNew)
                    {
                        button.Command = menuOption.Command;
                        button.AutomationId = $"nav_btn_{menuOption.IconName}";

                        // Disabled options become input-transparent rather than hidden. Both
                        // bindings follow later changes to the option's IsEnabled and icon.
                        button.SetBinding(InputTransparentProperty, new Binding("IsEnabled", converter: new InvBoolConverter(), source: menuOption));
                        button.SetBinding(ImageButton.SourceProperty, new Binding("IconImageSource", source: menuOption));

                        // Each new button gets its own star column, so new buttons share the row
                        // width equally.
                        MenuItemsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        MenuItemsGrid.Add(button, currentColumn);
                    }
                    // Advanced for reused buttons too. An option that throws never reaches this
                    // line, so it takes no column.
                    ++currentColumn;
                }
                catch (Exception e)
                {
                    // A failing option is logged and skipped, and the remaining options are still
                    // placed.
                    Console.WriteLine(e);
                }
            }
        }
    }

    private static void OnMenuItemsChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is ContactClaimHeader header)
        {
            header.UpdateClaimOptions();
        }
    }

    private void MenuItemsGrid_ColumnDefinitionsOnItemSizeChanged(object sender, EventArgs e)
    {
        // Skipped right after the columns are cleared, so the footer keeps its last span instead
        // of getting zero.
        if (MenuItemsGrid.ColumnDefinitions.Count != 0)
        {
            Grid.SetColumnSpan(MenuItemsFooter, MenuItemsGrid.ColumnDefinitions.Count);
        }
    }
}
