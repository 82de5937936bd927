using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Resources;

namespace Lightning.MAUI.Core.ViewModels.Reports;

public sealed class PackOutDetailPageViewModel : ObservableObject, IContentsReportItem
{
    private bool _isErrorImageVisible;

    /// <summary>
    /// iconUrl is not stored: IconUrl and Command stay null.
    /// </summary>
    public PackOutDetailPageViewModel(string? iconUrl = null)
    {
        // The title comes from app resources, whatever the arguments.
        Text = AppResources.ContentsInventorySheetTitle;
    }


    // Property to hold the navigation command
    public ICommandExt Command { get; }

    // Property to hold the icon url
    public string IconUrl { get; }

    // Property to hold the text for the category
    public string Text { get; }
    
    public bool IsErrorImageVisible
    {
        get => _isErrorImageVisible;
        set => SetProperty(ref _isErrorImageVisible, value);
    }
}
