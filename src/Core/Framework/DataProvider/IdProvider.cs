namespace Lightning.MAUI.Core.Framework.DataProvider;

/// <summary>
/// <see cref="IIdProvider"/> implementation.
/// </summary>
public sealed class IdProvider : IIdProvider
{
    /// <inheritdoc cref="IIdProvider.GetGuid"/>
    public Guid GetGuid() => Guid.NewGuid();
}
