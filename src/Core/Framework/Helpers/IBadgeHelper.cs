/*
 * Platform hook that sets the app badge to the given number.
 */
namespace Lightning.MAUI.Core.Framework.Helpers
{
    public interface IBadgeHelper
    {
        void SetBadge(int num);
    }
}
