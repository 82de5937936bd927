namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// Bool negation: the name App.xaml and the pages use for NotConverter.
    /// </summary>
    public sealed class InvBoolConverter : NotConverter
    {
    }
}
