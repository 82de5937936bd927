/*
 * Converts any entity to a string and back, with the type chosen by the caller.
 */
namespace Lightning.MAUI.Core.Shared.Serialization;

public interface ISerializer
{
	string Serialize<TEntity>(TEntity entity);
	TEntity Deserialize<TEntity>(string data);
}
