/*
 * Attribute, allowed only on fields, that holds one string given to its constructor and exposed
 * read-only afterwards.
 */
#nullable enable
using System;

namespace Lightning.MAUI.Core.Shared.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string stringValue)
        {
            StringValue = stringValue;
        }

        public string StringValue { get; }
    }
}
