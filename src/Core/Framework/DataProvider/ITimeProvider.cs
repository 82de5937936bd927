/*
 * Clock abstraction giving the current time as offset, local and UTC values.
 */
namespace Lightning.MAUI.Core.Framework.DataProvider
{
    public interface ITimeProvider
    {
        DateTimeOffset Now { get; }
        DateTime LocalNow { get; }
        DateTime UtcNow { get; }
    }
}
