namespace Lightning.MAUI.Core.Framework.DataProvider;

/// <summary>
/// <see cref="ITimeProvider"/> implementation.
/// </summary>
public sealed class TimeProvider : ITimeProvider
{
    /// <inheritdoc/>
    public DateTimeOffset Now => DateTimeOffset.Now;

    /// <inheritdoc/>
    public DateTime LocalNow => Now.LocalDateTime;

    /// <inheritdoc/>
    public DateTime UtcNow => Now.UtcDateTime;
}
