/*
 * Runs one-time app startup when the splash page first appears. It shows the loading dialog and
 * awaits AppService.Init. It then hides the dialog and navigates to the login route whether or not
 * Init threw. The _initialized flag stops later appearances from repeating this.
 */
using Lightning.MAUI.Core.Extensions;
#nullable enable

namespace Lightning.MAUI.Core.ViewModels;

public sealed class SplashPageViewModel : BasePageViewModel
{
  public override string PageName => "Splash";

  private bool _initialized;

  protected override bool InitCanLogout() => false;

  public override async void ViewAppearing()
  {
    try
    {
      base.ViewAppearing();

      // only do this once else it will loop every time app is backgrounded and then
      // re-opened.
      if (_initialized)
        return;

      _initialized = true;

      try
      {
        DialogService.ShowLoadingAsync();

        await AppService.Init();
      }
      catch (Exception e)
      {
        _Log.LogDebugException("MapViewModel", "Failed on appearing", e, nameof(ViewAppearing));
      }
      finally
      {
        await DialogService.HideLoadingAsync();
        // This sits in finally, so a failed Init still ends on the login page instead of leaving
        // the user on the splash screen.
        await NavigationService.GoToAsync(UI.Pages.Routes.Login);
      }
    }
    catch (Exception e)
    {
      _Log.LogException(nameof(ViewAppearing), e);
    }
  }
}
