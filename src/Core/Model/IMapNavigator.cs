/*
 * Declares one asynchronous operation that takes a claim and returns a plain Task.
 */
using Lightning.MAUI.Core.Services.Models.Claims;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Model;

public interface IMapNavigator
{
    Task NavigateToClaimAsync(Claim claim);
}
