using System;
using System.Collections.Generic;
using System.Reflection;

namespace Lightning.MAUI.Core.Plugins.Validation.Validators
{
	/// <summary>
	/// Validates a value based on a given function delegate.
	/// </summary>
	public sealed class FunctionValidator : Validator
    {
		/// <summary>
		/// The method is looked up by name on the sender at every IsValid call, not at
		/// construction.
		/// </summary>
		private readonly string _FuncName;
        private readonly Type _FuncParameterType;

        /// <summary>
        /// Creates a new instance of FunctionValidator
        /// </summary>
        /// <param name="funcName"> The name of the function that performs the validation.</param>
		/// <param name="funcParameterType">The type of the parameter that function is expecting.  This can be null.</param>
        public FunctionValidator(string funcName, Type funcParameterType = null)
        {
            _FuncName = funcName;
            _FuncParameterType = funcParameterType;
        }

        /// <summary>
        /// Returns a boolean value indicating whether or not the given value is valid as determined by the function provided in the constructor.
        /// </summary>
        /// <param name="value">The value to check for validity.</param>
        /// <returns>True if the given value is determined to be valid.  Otherwise False.</returns>
        public override bool IsValid(object value, object sender = null)
        {
            // The sender owns the method being invoked, so it is required even when value is null.
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }
            if (String.IsNullOrEmpty(_FuncName))
            {
                throw new ArgumentNullException("_FuncName cannot be empty.");
            }
            Type senderType = sender.GetType();

            List<Type> paramTypes = new List<Type>();
            if (_FuncParameterType != null)
            {
                paramTypes.Add(_FuncParameterType);
            }

            // GetRuntimeMethod finds only public methods whose parameters match exactly: none when
            // no type was given, otherwise a single parameter of that type.
            MethodInfo method = senderType.GetRuntimeMethod(_FuncName, paramTypes.ToArray());
            if (method == null)
            {
                throw new MissingMethodException($"Method {_FuncName} is missing.");
            }
            // A bool method passes only when it returns true. A false result falls through to the
            // final return false.
            if (method.ReturnType == typeof(bool))
            {
                object result = GetFunctionResult(value, sender, method);
                if (result is bool && (bool)result)
                {
                    return true;
                }
            }
            else if (method.ReturnType == typeof(string))
            {
                // A string method passes on null or whitespace. Any other text fails and replaces
                // Message.
                object result = GetFunctionResult(value, sender, method);
                string message = result as string;
                if (!string.IsNullOrWhiteSpace(message))
                {
                    Message = message;
                    return false;
                }
                return true;
            }
            else
            {
                throw new ArgumentException("Validate function must have return type as bool or string.");
            }
            return false;
        }

        private object GetFunctionResult(object value, object sender, MethodInfo method)
        {
            List<object> paramValues = new List<object>();
            // value is passed only when a parameter type was given. Otherwise the method is called
            // with no arguments.
            if (_FuncParameterType != null)
            {
                paramValues.Add(value);
            }
            object result = method.Invoke(sender, paramValues.ToArray());
            return result;
        }
    }
}
