/*
 * Splash page that, each time it appears, recolors the window's navigation bar and sets its
 * background and logo images.
 */
using Lightning.MAUI.Helpers;

namespace Lightning.MAUI.UI.Pages;

public partial class SplashPage : BasePage {
	public SplashPage() {
		InitializeComponent();
	}

	protected override void OnAppearing() {
		base.OnAppearing();

		// The bar is restyled only when the window's root page is a NavigationPage; otherwise only
		// the images are set.
		if (Window.Page is NavigationPage navPage) {
			navPage.BarBackgroundColor = ApplicationColors.privaliabluenav;
			navPage.BackgroundColor = ApplicationColors.privaliabluenav;
			navPage.BarTextColor = Colors.White;
		}

		_BackgroundImage.Source = "background_blur.png";
		_LargeAlvonexLogo.Source = "lightning_logo.png";
	}
}
