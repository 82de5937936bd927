/*
 * Lines of business as codes spaced by ten, each with a display Description; zero is Undefined.
 */
using System.ComponentModel;

namespace Lightning.MAUI.Core.Shared.Enums;

public enum LineOfBusinessCode
{
	[Description("Undefined")]
	Undefined = 0,
	[Description("General Liability")]
	GL = 10,
	[Description("Auto Liability")]
	AL = 20,
	[Description("Property Report")]
	PR = 30,
	[Description("Marine")]
	TM = 40,
}
