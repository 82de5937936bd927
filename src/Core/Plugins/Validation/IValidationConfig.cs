/*
 * CreateHashCallback maps one string to another, and the config exposes one settable callback of
 * that type.
 */
namespace Lightning.MAUI.Core.Plugins.Validation;

public delegate string CreateHashCallback(string value);

public interface IValidationConfig
{
    CreateHashCallback CreateHash { get; set; }
}
