/*
 * Two option kinds. FormOption is the zero value and so the default.
 */
namespace Lightning.MAUI.Core.Model;

public enum OptionItemKind
{
    FormOption,
    FormInput
}
