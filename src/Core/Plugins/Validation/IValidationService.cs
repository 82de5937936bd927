/*
 * Validation contract that can validate every property of a sender or a single property. A single
 * property is named either by expression or by string, and the string overload defaults to the
 * calling member's name through CallerMemberName. Translation, message joining, evaluate-all
 * behaviour and hashing are configurable.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Lightning.MAUI.Core.Plugins.Validation;

public interface IValidationService
{
    Func<string, string> Translate { get; set; }

    bool EvaluateAll { get; set; }

    string MessageJoiner { get; set; }

    bool ValidateAll(object sender);

    bool Validate<T>(object sender, Expression<Func<T>> property);

    bool Validate(object sender, [CallerMemberName] string property = "");

    string CreateHash(string value);
}
