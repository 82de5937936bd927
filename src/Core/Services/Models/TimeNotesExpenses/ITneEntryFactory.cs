/*
 * Creates a TneEntry for a claim from description, amount, hours, quantity, date and work code.
 */
namespace Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;

public interface ITneEntryFactory
{
	TneEntry New(string claimUniqueId, string description, decimal amount, decimal hours, decimal quantity, DateTimeOffset transactionDate, string workCode);
}
