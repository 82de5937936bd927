/*
 * Newtonsoft converter between bool and the strings Y and N. When inverted, both directions flip:
 * true writes N, and any string other than Y reads as true.
 */
using System;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Serialization
{
    public sealed class YesNoFlagConverter : JsonConverter
    {
        private const string YES_FLAG = "Y";
        private const string NO_FLAG = "N";
        private readonly bool _inverted;

        public YesNoFlagConverter()
            : this(false)
        {
        }

        public YesNoFlagConverter(bool inverted)
        {
            // The attribute form [JsonConverter(typeof(YesNoFlagConverter))] uses the
            // parameterless constructor, so that form is never inverted.
            _inverted = inverted;
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            var booleanValue = (bool)value!;

            if (_inverted)
            {
                booleanValue = !booleanValue;
            }

            writer.WriteValue(booleanValue ? YES_FLAG : NO_FLAG);
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.String)
            {
                var stringValue = reader.Value?.ToString();

                // Only an exact, case-sensitive Y counts; lowercase y, blanks and any other text
                // are false before inversion.
                var result = !string.IsNullOrWhiteSpace(stringValue) && stringValue.Equals(YES_FLAG);

                if (_inverted)
                {
                    result = !result;
                }

                return result;
            }

            // Non-string tokens return false without inversion, so even an inverted converter
            // reads a JSON true or null as false.
            return false;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool);
        }
    }
}
