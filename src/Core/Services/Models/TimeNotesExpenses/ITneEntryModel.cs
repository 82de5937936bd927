/*
 * Read-only, Guid-keyed shared view of a time or expense entry: claim, description, amount, hours,
 * quantity, date and work code.
 */
namespace Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;

public interface ITneEntryModel
	: ISharedModel<Guid>
{
	string ClaimUniqueId { get; }
	string Description { get; }
	decimal Amount { get; }
	decimal Hours { get; }
	decimal Quantity { get; }
	DateTimeOffset TransactionDate { get; }
	string WorkCode { get; }
}
