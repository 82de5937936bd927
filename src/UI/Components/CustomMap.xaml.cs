/*
 * Display style of the custom map, satellite or street; zero is Satellite.
 */
using Microsoft.Maui.Controls.Maps;

namespace Lightning.MAUI.UI.Components;

public enum CustomMapType
{
	Satellite,
	Street
}
