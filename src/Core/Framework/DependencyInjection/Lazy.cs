/*
 * Defers resolving T from App.ServiceProvider until Value is first read. A null from an
 * unregistered service is cached like any other value.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Lightning.MAUI.Core.Framework.DependencyInjection;

/// <inheritdoc />
public sealed class Lazy<T> : System.Lazy<T>, ILazy<T> where T : class
{
    /// <inheritdoc />
    public Lazy() : base(() => App.ServiceProvider.GetService<T>())
    {
    }

    T ILazy<T>.Value => Value;

    bool ILazy<T>.IsValueCreated => IsValueCreated;
}
