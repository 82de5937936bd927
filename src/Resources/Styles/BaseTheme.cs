/*
 * Holds fixed colours as static readonly Color values. Each is parsed once from its hex string
 * when the class is first used, so converters, controls and the shared styles can read them from
 * code without looking up App resources.
 */
using Microsoft.Maui.Graphics;

namespace Lightning.MAUI.Resources.Styles;

/// <summary>
/// The App.xaml colours that code reads directly.
/// </summary>
public static class BaseTheme
{
	public static readonly Color ActiveText = Color.FromArgb("#323B4F");
	public static readonly Color AlvonexGreen = Color.FromArgb("#89C540");
	public static readonly Color AlvonexGreenalt = Color.FromArgb("#4CB648");
	public static readonly Color AlvonexGrey4 = Color.FromArgb("#F3F3F3");
	public static readonly Color AlvonexOrange = Color.FromArgb("#F1761F");
	public static readonly Color ErrorBackground = Color.FromArgb("#FEE9E8");
	/// <summary>
	/// This has the same value as LightBlueGrey, but the two fields are independent, so changing
	/// one leaves the other as it is.
	/// </summary>
	public static readonly Color GraySeparator = Color.FromArgb("#C7C7CC");
	public static readonly Color InfoGrayTextColor = Color.FromArgb("#8E8E93");
	public static readonly Color LightBlueGrey = Color.FromArgb("#C7C7CC");
	public static readonly Color Tomato = Color.FromArgb("#F1291F");
}
