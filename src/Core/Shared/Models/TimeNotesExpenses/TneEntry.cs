/*
 * Time, notes and expenses entry. Id and ClaimUniqueId map to the JSON keys Guid and
 * ClaimUniqueID. It also holds a description, amount, hours, quantity, an offset-aware transaction
 * date and a work code string.
 */
using System;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.TimeNotesExpenses
{
    public class TneEntry
    {
        [JsonProperty("Guid")] public virtual Guid Id { get; set; }

        [JsonProperty("ClaimUniqueID")] public string ClaimUniqueId { get; set; }

        [JsonProperty] public string Description { get; set; }

        [JsonProperty] public decimal Amount { get; set; }

        [JsonProperty] public decimal Hours { get; set; }

        [JsonProperty] public decimal Quantity { get; set; }

        [JsonProperty] public DateTimeOffset TransactionDate { get; set; }

        [JsonProperty] public string WorkCode { get; set; }
    }
}
