using System;

namespace Lightning.MAUI.Core.Plugins.Validation
{
	/// <summary>
	/// AllowMultiple lets one property carry several validators. Order ranks them, and every
	/// validator defaults to 0.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public abstract class Validator : Attribute
	{
		/// <summary>
		/// Gets a boolean value indicating whether or not the validation check 
		/// is required to be made.
		///  Default value if not declared is true.
		/// </summary>
		public virtual bool Required { get; set; } = true;

		/// <summary>
		/// Gets a value that is the message to be returned should the validation fail.
		/// </summary>
		public virtual string Message { get; set; }

		/// <summary>
		/// Gets a value that indicates the order in which each validation criteria should be run against.
		/// </summary>
		public virtual int Order { get; set; } = 0;

		/// <summary>
		/// Gets a value that indicates if the validation failure is cascaded to affect the entire validation of the object instance. 
		/// If true, then the validation attempt that fails will result in the entire object being considered not valid, regardless
		/// of any other property on the object.  This is considered the default.  If false, then the validation messages will be
		/// stored on the object, but the entire validation of the object should continue.  The UI may need to disable controls
		/// based on this flag in the event the messages are being used for notification purposes only.
		/// </summary>
		public virtual bool CascadeOnFailure { get; set; } = true;

		/// <summary>
		/// Gets a value that indicates on a failure of this validation, what is the property to place the failed message.
		/// </summary>
		public virtual string OutputProperty { get; set; } = null;

        /// <summary>
        /// Returns a boolean value indicating whether or not the given value is valid
        /// when run through this validator.
        /// </summary>
        /// <param name="value">The value to check for validity.</param>
        /// <returns>True if the given value is determined to be valid.  Otherwise False.</returns>
        public abstract bool IsValid(object value, object sender = null);
    }

    /// <summary>
    /// This is a separate base that is not an attribute. Message and Order are fixed at
    /// construction, and Order stays 0 when only a message is given.
    /// </summary>
    public abstract class ValidatorBase
    {
        public abstract bool IsValid(object value);
        public string Message { get; }
        public int Order { get; }

        protected ValidatorBase(string message)
        {
            Message = message;
        }

        protected ValidatorBase(string message, int order) : this(message)
        {
            Order = order;
        }
    }
}
