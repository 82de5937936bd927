/*
 * Service types as integer codes spaced by ten, each with a Description text; zero is Undefined.
 */
using System.ComponentModel;
using Lightning.MAUI.Core.Shared.Serialization;

namespace Lightning.MAUI.Core.Shared.Enums;

public enum ServiceTypeCode
{
	[Description("Undefined")]
	Undefined = 0,
	[Description("Task")]
	TASK = 10,
	[Description("CXPTask")]
	CXPTask = 20,
	[Description("CXPTSKPL")]
	CXPTSKPL = 30,
}
