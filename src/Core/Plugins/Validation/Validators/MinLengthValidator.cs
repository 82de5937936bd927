using System;

namespace Lightning.MAUI.Core.Plugins.Validation.Validators
{
	public class MinLengthValidator : Validator
	{
		public MinLengthValidator(int length)
		{
			this.Length = length;
		}

		/// <summary>
		/// Gets the minimum length that the given 
		/// string must be equal to or greater than in order to be valid.
		/// </summary>
		public int Length { get; set; }

        /// <summary>
        /// Returns a boolean value indicating whether or not the given value is valid
        /// as determined by the criteria set for the given instance.
        /// </summary>
        /// <param name="value">The value to check for validity.</param>
        /// <returns>True if the given value is determined to be valid.  Otherwise False.</returns>
        public override bool IsValid(object value, object sender = null)
        {
            // A null value fails rather than throwing, and any non-string value throws.
            if (value == null) return false;
            var stringValue = value as string;
            if (stringValue == null)
            {
                throw new Exception("Minimum length validation can only be performed on a string value.");
            }
            // The empty string always fails, even when Length is 0. With Length 3, "abc" passes
            // and "ab" fails.
            return !string.IsNullOrEmpty(stringValue) && stringValue.Length >= Length;
        }
    }
}
