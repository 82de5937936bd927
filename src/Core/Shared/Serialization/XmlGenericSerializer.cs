/*
 * ISerializer that builds a new System.Xml XmlSerializer for TEntity on each call, producing and
 * reading XML text.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Lightning.MAUI.Core.Shared.Serialization
{
    public class XmlGenericSerializer : ISerializer, IDisposable
    {
        public void Dispose() { /* Nothing to do here */ }

        public string Serialize<TEntity>(TEntity entity)
        {
            var serializer = new XmlSerializer(typeof(TEntity));

            using var stream = new MemoryStream();

            serializer.Serialize(stream, entity);

            var data = stream.ToArray();
            // The whole buffer is decoded as UTF-8 to match the encoding the serializer writes.
            var text = Encoding.UTF8.GetString(data, 0, data.Length);

            return text;
        }

        public TEntity Deserialize<TEntity>(string data)
        {
            var serializer = new XmlSerializer(typeof(TEntity));

            using var reader = new StringReader(data);

            // XmlSerializer.Deserialize throws InvalidOperationException when the XML does not fit
            // TEntity.
            var entity = (TEntity)serializer.Deserialize(reader)!;

            return entity;
        }
    }
}
