/*
 * User types as integer codes with Description text; zero is Undefined.
 */
using System.ComponentModel;
using Lightning.MAUI.Core.Shared.Serialization;

namespace Lightning.MAUI.Core.Shared.Enums;

public enum UserTypes
{
	[Description("Undefined")]
	Undefined = 0,
	[Description("Full Time Employee")]
	FTE = 10,
	[Description("On Demand Adjuster")]
	ODA = 20,
	/// <summary>
	/// The leading underscore is needed because identifiers cannot start with a digit.
	/// </summary>
	[Description("1099")]
	_1099 = 1099,
	[Description("CW")]
	CW = 30
}
