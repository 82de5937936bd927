/*
 * Time, notes and expense entry stored in SQLite and read from JSON through the constructor that
 * takes every field. Id and CreatedDate are write-once: after a non-default value is set, any
 * further assignment throws. ErrorMessage drives HasError, and EntryValue picks the first non-zero
 * value among Hours, Amount and Quantity.
 */
using Lightning.MAUI.Core.Shared.Interfaces;
using Lightning.MAUI.Core.Shared.Models.TimeNotesExpenses;
using Newtonsoft.Json;
using SQLite;
using System;

namespace Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;

public sealed class TneEntry : Lightning.MAUI.Core.Shared.Models.TimeNotesExpenses.TneEntry, ITneEntryModel
{
    private DateTimeOffset _createdDate;

    [JsonConstructor]
    internal TneEntry(
        Guid id,
        string claimUniqueId,
        string description,
        decimal amount,
        decimal hours,
        decimal quantity,
        DateTimeOffset transactionDate,
        string workCode,
        DateTimeOffset createdDate)
    {
        Id = id;
        ClaimUniqueId = claimUniqueId;
        Description = description;
        Amount = amount;
        Hours = hours;
        Quantity = quantity;
        TransactionDate = transactionDate;
        WorkCode = workCode;
        CreatedDate = createdDate;
    }

    /// <summary>
    /// Sets only the Id; the other fields, including CreatedDate, keep their defaults and can still
    /// be set once.
    /// </summary>
    internal TneEntry(Guid id)
    {
        Id = id;
    }

    public TneEntry()
    {
    }

    [PrimaryKey]
    public override Guid Id
    {
        get => base.Id;
        set
        {
            // Any assignment after a non-empty Guid throws, even of the same value; while Id is
            // still Guid.Empty it can be set again.
            if (Id != default)
            {
                throw new InvalidOperationException($"Unable to change Id after it has been set");
            }

            base.Id = value;
        }
    }

    public DateTimeOffset CreatedDate
    {
        get => _createdDate;
        set
        {
            // Same write-once rule: while CreatedDate equals default(DateTimeOffset) it can be
            // assigned, and after that each assignment throws.
            if (CreatedDate != default)
            {
                throw new InvalidOperationException($"Unable to change CreatedDate after it has been set");
            }
            _createdDate = value;
        }
    }

    public string ErrorMessage { get; set; }

    [JsonIgnore]
    [SQLite.Ignore]
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    [JsonIgnore]
    [SQLite.Ignore]
    public decimal EntryValue
    {
        // Returns the signed value, not the absolute one, because Abs only tests for non-zero.
        // Hours 0 and Amount -12.50 yield -12.50, while Hours 1.5 wins over any Amount.
        get
        {
            var absHours = Math.Abs(Hours);
            var absAmount = Math.Abs(Amount);
            var absQuantity = Math.Abs(Quantity);

            if (absHours > 0)
            {
                return Hours;
            }
            else if (absAmount > 0)
            {
                return Amount;
            }
            else if (absQuantity > 0)
            {
                return Quantity;
            }
            else
            {
                return 0;
            }
        }
    }
}
