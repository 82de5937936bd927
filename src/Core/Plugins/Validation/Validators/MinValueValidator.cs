/*
 * Passes when the value is an int, or text that int.Parse accepts, that is at least the minimum;
 * null or unparseable input returns false.
 */
namespace Lightning.MAUI.Core.Plugins.Validation.Validators;

public class MinValueValidator : Validator
{
    public MinValueValidator(int minValue)
    {
        MinValue = minValue;
    }

    private int MinValue { get; set; }

    public override bool IsValid(object value, object sender = null)
    {
        try
        {
            if (value == null)
            {
                return false;
            }

            int number;
            if (value is int)
            {
                number = (int)value;
            }
            else
            {
                // For example, "5" passes a minimum of 3, while "5.0" or "abc" throw here and end
                // in the catch as false.
                number = int.Parse(value.ToString() ?? string.Empty);
            }

            return number >= MinValue;
        }
        catch
        {
            return false;
        }
    }
}
