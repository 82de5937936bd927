/*
 * Newtonsoft converter that writes enum values as the text in each member's StringValueAttribute
 * and reads that text back. CanConvert accepts an enum or a nullable enum only when every member
 * has a distinct, non-blank attribute string. ReadJson maps a string token to the matching member,
 * and WriteJson emits the attribute text.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Serialization
{
    public sealed class StringValueConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            // Expects a boxed enum; CanConvert admits only enum types.
            var enumValue = (Enum)value!;

            writer.WriteValue(GetEnumStringValue(enumValue));
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.String)
            {
                var stringValue = reader.Value?.ToString();

                // Null or empty strings read as null, which fits nullable enum properties.
                if (string.IsNullOrEmpty(stringValue))
                    return null;

                // Nullable<E> is unwrapped so that Enum.Parse receives the enum type E itself.
                return GetEnumFromStringValue(Nullable.GetUnderlyingType(objectType) ?? objectType, stringValue);
            }

            // Every non-string token, numbers and JSON null included, reads as null.
            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            var typeInfo = objectType.GetTypeInfo();
            // For a Nullable<E> type, the checks below run on E.
            if (typeInfo.IsGenericType && typeInfo.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                typeInfo = Nullable.GetUnderlyingType(objectType)?.GetTypeInfo();
            }

            if (typeInfo is not { IsEnum: true })
            {
                return false;
            }

            //NOTE: Perform a sanity check to ensure that all of the enumeration members have a string equivalent defined
            var enumValues = System.Enum.GetValues(typeInfo.AsType()).Cast<Enum>();
            var enumStringValues = enumValues.Select(GetEnumStringValue);

            var enumStringHashSet = new System.Collections.Generic.HashSet<string>();

            foreach (var enumStringValue in enumStringValues)
            {
                if (string.IsNullOrWhiteSpace(enumStringValue))
                {
                    // A member without the attribute maps to an empty string and fails here, so
                    // the converter declines the whole enum.
                    return false;
                }

                if (enumStringHashSet.Contains(enumStringValue))
                {
                    // Two members with the same string would make reading ambiguous, so a
                    // duplicate also rejects the enum.
                    return false;
                }

                enumStringHashSet.Add(enumStringValue);
            }

            return true;
        }

        private object GetEnumFromStringValue(Type objectType, string stringValue)
        {
            var typeInfo = objectType.GetTypeInfo();
            var members = typeInfo.GetMembers();

            //NOTE: This will throw an exception on deserialization if a match on StringValue is not found - which hard fails deserialization
            var member = members.First(x =>
            {
                var stringValueAttribute = x.GetCustomAttribute<StringValueAttribute>();
                // string.Equals is ordinal and case-sensitive, so the JSON text must match the
                // attribute exactly.
                return stringValueAttribute != null && stringValueAttribute.StringValue.Equals(stringValue);
            });

            // Parsing by member name returns the boxed enum value.
            return System.Enum.Parse(objectType, member.Name);
        }

        private string GetEnumStringValue(Enum enumValue)
        {
            var typeInfo = enumValue.GetType().GetTypeInfo();
            // ToString gives the member name for a defined value. For a number with no named
            // member, or for combined flags such as "A, B", GetMember finds nothing and First
            // throws.
            var member = typeInfo.GetMember(enumValue.ToString()).First();

            var stringValueAttribute = member.GetCustomAttribute<StringValueAttribute>();

            if (stringValueAttribute != null)
                return stringValueAttribute.StringValue;

            return string.Empty;
        }
    }
}
