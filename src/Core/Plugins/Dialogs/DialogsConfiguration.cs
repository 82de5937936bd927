namespace Lightning.MAUI.Core.Plugins.Dialogs;

public class DialogsConfiguration : IDialogsConfiguration
{
    /// <summary>
    /// Null until set; DialogService then uses its own ProgressDialog.
    /// </summary>
    public Func<string, IProgressDialog> CustomLoadingDialog { get; set; }
}
