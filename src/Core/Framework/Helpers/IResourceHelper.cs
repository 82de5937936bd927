/*
 * Lists the resource names found under a given directory.
 */
namespace Lightning.MAUI.Core.Framework.Helpers
{
    public interface IResourceHelper
    {
        string[] GetResourceList(string dir);
    }
}
