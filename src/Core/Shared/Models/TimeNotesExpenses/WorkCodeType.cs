/*
 * Kinds of work code, each tagged with a short StringValue text; Newtonsoft.Json routes this enum
 * through StringValueConverter.
 */
using Lightning.MAUI.Core.Shared.Serialization;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.TimeNotesExpenses;

[JsonConverter(typeof(StringValueConverter))]
public enum WorkCodeType
{
	[StringValue("UNK")]
	Unknown = 0,
	[StringValue("HRS")]
	Hours = 1,
	[StringValue("QTY")]
	Quantity = 2,
	[StringValue("Exp")]
	Expense = 3
}
