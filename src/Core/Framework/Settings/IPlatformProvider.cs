namespace Lightning.MAUI.Core.Framework.Settings
{
    public interface IPlatformProvider
    {
        /// <summary>
        /// Provides information of current platform
        /// </summary>
        string Platform { get; }
    }
}
