namespace Lightning.MAUI.Core.Plugins.Configuration;

/// <summary>
/// Marks a plugin's configuration class (validation, analytics).
/// </summary>
public interface ILightningMauiPluginConfiguration
{
}
