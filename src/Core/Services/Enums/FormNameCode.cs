/*
 * Lists form and report kinds as integer codes, each carrying a Description text that readers of
 * System.ComponentModel attributes can display.
 */
using System.ComponentModel;
using Lightning.MAUI.Core.Shared.Serialization;

namespace Lightning.MAUI.Core.Services.Enums;

public enum FormNameCode
{
	/// <summary>
	/// Zero, the default of an unset field, reads as Undefined.
	/// </summary>
	[Description("Undefined")]
	Undefined = 0,
	/// <summary>
	/// Codes step by ten from 10 to 200, so a value such as 15 matches no member.
	/// </summary>
	[Description("Option 6 Sub")]
	Option6 = 10,
	[Description("Flooring Sub")]
	Floring = 20,
	[Description("Contents Sub")]
	Contents = 30,
	[Description("Sub-Form For Roof")]
	Roof = 40,
	[Description("Electrical Sub")]
	Electrical = 50,
	[Description("Scope Report")]
	Scope = 60,
	[Description("Add Offset Sub")]
	Offset = 70,
	[Description("Qty Option 2 Sub")]
	QtyOption2 = 80,
	[Description("Doors Sub")]
	Doors = 90,
	[Description("Sub-Form for Siding")]
	Siding = 100,
	[Description("Windows Sub")]
	Windows = 110,
	/// <summary>
	/// ContentsForm (120) is a separate code from Contents (30).
	/// </summary>
	[Description("Sub-Form For Contents")]
	ContentsForm = 120,
	[Description("Sub-Form For Bathroom")]
	Bathroom = 130,
	[Description("Walls Sub")]
	Walls = 140,
	[Description("Property Report")]
	Property = 150,
	[Description("Liability Report")]
	Liability = 160,
	[Description("Sub-Form For Kitchen")]
	Kitchen = 170,
	[Description("Sub-Form For General Room")]
	GeneralRoom = 180,
	[Description("Ceiling Sub")]
	Ceiling = 190,
	[Description("On Demand Report")]
	Demand = 200
}
