/*
 * A row in the contents report list that holds the content inventory sheet switch. When the
 * toggled state actually changes, the new value goes to the callback given to the constructor, so
 * the owning page can react. The enabled flag and the error-image flag only raise change
 * notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Plugins.Dialogs;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Services.Models.Reporting;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Resources;

namespace Lightning.MAUI.Core.ViewModels.Reports
{
    public sealed class ContentInventorySheetToggleViewModel : ObservableObject, IContentsReportItem
    {
        bool _isContentInventorySheetToggled;
        bool _isContentInventorySheetEnabled;
        bool _isErrorImageVisible;
        readonly Func<bool, Task> _toggled;

        public string Text { get; }

        public bool IsContentInventorySheetToggled
        {
            get => _isContentInventorySheetToggled;
            set
            {
                // SetProperty returns false for an unchanged value, so setting the same state
                // again does not call the callback. The callback's Task is not awaited, so the
                // setter returns before the owner's async work finishes.
                if (SetProperty(ref _isContentInventorySheetToggled, value))
                    _toggled?.Invoke(IsContentInventorySheetToggled);
            }
        }

        public bool IsContentInventorySheetEnabled
        {
            get => _isContentInventorySheetEnabled;
            set => SetProperty(ref _isContentInventorySheetEnabled, value);
        }

        public bool IsErrorImageVisible
        {
            get => _isErrorImageVisible;
            set => SetProperty(ref _isErrorImageVisible, value);
        }

        public string Description { get; set; }

        public ICommandExt Command { get; }

        public ContentInventorySheetToggleViewModel(Func<bool, Task> toggled, string iconUrl = null)
        {
            // The row text is the localized sheet title. Nothing else in this constructor sets it.
            Text = AppResources.ContentsInventorySheetTitle;
            _toggled = toggled;
        }
    }
}
