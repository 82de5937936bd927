/*
 * Static JSON helpers built on Newtonsoft's JsonSerializer with default settings. They write to a
 * string or a stream and read from a string. Both readers throw ArgumentException on text
 * containing DOCTYPE html, before any parsing. The generic reader keeps the default null handling,
 * while the Type-based reader skips JSON nulls.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Serialization
{
    public static class Serializer
    {
        public static string Serialize<TEntity>(TEntity entity)
        {
            var serializer = new JsonSerializer();

            using var writer = new StringWriter();

            serializer.Serialize(writer, entity);
            writer.Flush();

            return writer.ToString();
        }

        public static void Serialize<TEntity>(TEntity entity, Stream stream)
        {
            // Disposing the StreamWriter also closes the caller's stream, so that stream cannot be
            // used after this returns.
            using var writer = new StreamWriter(stream);

            writer.Write(Serialize<TEntity>(entity));
            writer.Flush();
        }

        public static TEntity Deserialize<TEntity>(string json)
        {
            // Contains throws on a null json, so callers must pass a string.
            if (json.Contains("DOCTYPE html"))
            {
                throw new ArgumentException("Cannot deserialize HTML");
            }

            var serializer = new JsonSerializer();

            try
            {
                using var reader = new StringReader(json);
                using var jsonReader = new JsonTextReader(reader);

                // A JSON null literal returns default(TEntity) despite the null-forgiving
                // operator.
                return serializer.Deserialize<TEntity>(jsonReader)!;
            }
            catch (JsonSerializationException)
            {
                throw;
            }
        }

        public static object? Deserialize(Type entityType, string json)
        {
            if (json.Contains("DOCTYPE html"))
            {
                throw new ArgumentException("Cannot deserialize HTML");
            }

            // Ignore leaves a property unchanged when its JSON value is null, instead of assigning
            // null to it.
            var serializer = new JsonSerializer { NullValueHandling = NullValueHandling.Ignore };

            try
            {
                using var reader = new StringReader(json);
                using var jsonReader = new JsonTextReader(reader);
                return serializer.Deserialize(jsonReader, entityType);
            }
            catch (JsonSerializationException)
            {
                throw;
            }
        }
    }
}
