namespace Lightning.MAUI.UI.Infrastructure;

/// <summary>
/// The activity log has one kind of row.
/// </summary>
public class ActivityLogDataTemplateSelector : DataTemplateSelector
{
    #region Public Properties
    public DataTemplate? LogItemTemplate { get; set; }
    #endregion

    #region Methods
    protected override DataTemplate? OnSelectTemplate(object item, BindableObject container)
        => LogItemTemplate;
    #endregion
}
