/*
 * One asynchronous Destroy operation that returns a plain Task.
 */
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services;

public interface IDestroyable
{
    Task Destroy();
}
