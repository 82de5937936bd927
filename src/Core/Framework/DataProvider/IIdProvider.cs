/*
 * Guid source behind an interface, so callers can be given any implementation.
 */
namespace Lightning.MAUI.Core.Framework.DataProvider
{
    public interface IIdProvider
    {
        Guid GetGuid();
    }
}
