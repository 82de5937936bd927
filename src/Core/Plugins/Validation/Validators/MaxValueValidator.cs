using System;

namespace Lightning.MAUI.Core.Plugins.Validation.Validators
{
	public class MaxValueValidator : Validator
	{
		public MaxValueValidator(int maxValue)
		{
			MaxValue = maxValue;
		}

		/// <summary>
		/// Gets the value that the given value must be less than
		/// in order to be considered valid.
		/// </summary>
		public int MaxValue { get; set; }

        /// <summary>
        /// Returns a boolean value indicating whether or not the given value is valid
        /// as determined by the criteria set for the given instance.
        /// </summary>
        /// <param name="value">The value to check for validity.</param>
        /// <returns>True if the given value is determined to be valid.  Otherwise False.</returns>
        public override bool IsValid(object value, object sender = null)
        {
            try
            {
                // Unboxing to int? fails for a boxed long, double or string, and the catch turns
                // that into false.
                var valueToCheck = (int?)value;
                // The comparison is strict: with MaxValue 10, 9 passes and 10 fails. A null value
                // compares false, so it fails too.
                return MaxValue > valueToCheck;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
