/*
 * Objects that produce a validation string through a single method.
 */
namespace Lightning.MAUI.Core.Plugins.Validation;

public interface IValidated
{
    string GetValidationString();
}
