namespace Lightning.MAUI.Core.Framework.DependencyInjection
{
    /// <summary>
    /// Represents a lazily-initialized value.
    /// Used to inject a dependency only in particular scenario.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface ILazy<out T>
    {
        /// <summary>
        /// Gets the lazily initialized value of the current Lazy instance.
        /// </summary>
        T Value { get; }

        /// <summary>
        /// Gets a value indicating whether a value has been created for this Lazy instance.
        /// </summary>
        bool IsValueCreated { get; }
    }
}
