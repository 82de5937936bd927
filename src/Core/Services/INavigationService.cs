/*
 * Declares route-based navigation: going forward to a route with optional parameters, and going
 * back either to a route or by a number of pages.
 */
namespace Lightning.MAUI.Core.Services;

public interface INavigationService
{
	Task GoToAsync(string route, bool animate = true, Dictionary<string, object> parameters = null);

	Task GoBackAsync(string backRoute = null, Dictionary<string, object> parameters = null);

	Task GoBackAsync(int numberOfPagesToClose, Dictionary<string, object> parameters = null);
}
