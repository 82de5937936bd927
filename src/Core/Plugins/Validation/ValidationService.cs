using System.Linq.Expressions;
using System.Reflection;

namespace Lightning.MAUI.Core.Plugins.Validation;

/// <summary>
/// Runs the Validator attributes on a sender's properties in their Order. A failing validator's
/// message goes through Translate into the sender's OutputProperty; a property that passes clears
/// its OutputProperty. A failure with CascadeOnFailure makes the sender invalid. Unless EvaluateAll
/// is set, a property stops at its first cascading failure and ValidateAll at the first invalid property.
/// </summary>
public class ValidationService : IValidationService
{
    private readonly IValidationConfig _Config;

    public ValidationService(IValidationConfig config)
    {
        _Config = config;
    }

    #region Properties

    public Func<string, string> Translate { get; set; }

    public bool EvaluateAll { get; set; } = true;

    public string MessageJoiner { get; set; } = Environment.NewLine;

    #endregion

    #region Methods

    public bool ValidateAll(object sender)
    {
        var isValid = true;
        foreach (var property in sender.GetType().GetRuntimeProperties()
                     .Where(p => p.GetCustomAttributes<Validator>(true).Any()))
        {
            isValid &= ValidateProperty(sender, property);
            if (!isValid && !EvaluateAll)
                break;
        }

        return isValid;
    }

    public bool Validate<T>(object sender, Expression<Func<T>> property)
    {
        var member = property.Body as MemberExpression
                     ?? (property.Body as UnaryExpression)?.Operand as MemberExpression;
        return Validate(sender, member?.Member.Name);
    }

    public bool Validate(object sender, [CallerMemberName] string property = "")
    {
        var propertyInfo = string.IsNullOrEmpty(property) ? null : sender?.GetType().GetRuntimeProperty(property);
        return propertyInfo == null || ValidateProperty(sender, propertyInfo);
    }

    public string CreateHash(string value) => _Config?.CreateHash?.Invoke(value);

    private bool ValidateProperty(object sender, PropertyInfo property)
    {
        var validators = property.GetCustomAttributes<Validator>(true).OrderBy(v => v.Order).ToList();
        if (validators.Count == 0)
            return true;

        var value = property.GetValue(sender);
        var isValid = true;
        var messages = new Dictionary<string, List<string>>();
        foreach (var validator in validators)
        {
            // A validator that is not required only checks a value that was given.
            if (!validator.Required && (value == null || value is string s && string.IsNullOrEmpty(s)))
                continue;

            if (validator.IsValid(value, sender))
                continue;

            if (validator.OutputProperty != null)
            {
                if (!messages.TryGetValue(validator.OutputProperty, out var list))
                    messages[validator.OutputProperty] = list = [];
                list.Add(Translate == null || string.IsNullOrEmpty(validator.Message) ? validator.Message : Translate(validator.Message));
            }

            if (validator.CascadeOnFailure)
            {
                isValid = false;
                if (!EvaluateAll)
                    break;
            }
        }

        foreach (var outputProperty in validators.Select(v => v.OutputProperty).Where(p => p != null).Distinct())
        {
            var message = messages.TryGetValue(outputProperty, out var list)
                ? string.Join(MessageJoiner, list.Where(m => !string.IsNullOrEmpty(m)))
                : null;
            sender.GetType().GetRuntimeProperty(outputProperty)?.SetValue(sender, message);
        }

        return isValid;
    }

    #endregion
}
