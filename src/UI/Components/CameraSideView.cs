/*
 * Which camera faces are used; zero, the default, is Rear.
 */
namespace Lightning.MAUI.UI.Components;

public enum CameraSideView
{
	Rear, Front
}
