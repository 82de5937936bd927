/*
 * Builds new TneEntry instances with the Id drawn from the injected IIdProvider and CreatedDate
 * from ITimeProvider.Now, so the caller supplies only the claim and entry data. It goes through
 * the internal full constructor, which sets these write-once fields during construction.
 */
using Lightning.MAUI.Core.Framework.DataProvider;
using System;

namespace Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;

public sealed class TneEntryFactory : ITneEntryFactory
{
    private readonly IIdProvider _IdProvider;
    private readonly ITimeProvider _timeProvider;

    public TneEntryFactory(
        IIdProvider idProvider,
        ITimeProvider timeProvider)
    {
        _IdProvider = idProvider;
        _timeProvider = timeProvider;
    }

    public TneEntry New(
        string claimUniqueId,
        string description,
        decimal amount,
        decimal hours,
        decimal quantity,
        DateTimeOffset transactionDate,
        string workCode)
    {
        return new TneEntry(
            _IdProvider.GetGuid(),
            claimUniqueId,
            description,
            amount,
            hours,
            quantity,
            transactionDate,
            workCode,
            _timeProvider.Now);
    }
}
