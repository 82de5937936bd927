using System;

namespace Lightning.MAUI.Core.Plugins.Dialogs;

/// <summary>
/// Settable, so the factory can be replaced after setup.
/// </summary>
public interface IDialogsConfiguration
{
    /// <summary>
    /// A simple loading dialog only has a message and will block background interaction
    /// </summary>
    Func<string, IProgressDialog> CustomLoadingDialog { get; set; }
}
