/*
 * Declares the synchronizer for Claim items keyed by nullable Guid, adding nothing to
 * ServerSourceSynchronizer.
 */
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Services.Models.Claims;

namespace Lightning.MAUI.Core.Synchronizers {

    public class ClaimSynchronizer : ServerSourceSynchronizer<Claim, Guid?> {
        public ClaimSynchronizer() { }
    }
}
