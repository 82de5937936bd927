/*
 * Contract for a component whose state can be reset asynchronously.
 */
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Contracts
{
    public interface IResettable
    {
        Task ResetAsync();
    }
}
