/*
 * ISerializer that forwards both calls to the static Serializer, so it shares that class's HTML
 * check and default JSON settings.
 */
namespace Lightning.MAUI.Core.Shared.Serialization
{
    public class JsonGenericSerializer : ISerializer
    {
        public string Serialize<TEntity>(TEntity entity)
        {
            return Serializer.Serialize<TEntity>(entity);
        }

        public TEntity Deserialize<TEntity>(string data)
        {
            return Serializer.Deserialize<TEntity>(data);
        }
    }
}
