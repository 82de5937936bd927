/*
 * Repository for ContentInventoryLogItem records, with all behavior inherited unchanged from
 * RepositoryBase.
 */
using Lightning.Core.Repositories;
using Lightning.MAUI.Core.Services.Models.Reporting;

namespace Lightning.MAUI.Core.Repositories
{
    public sealed class ContentInventoryLogItemRepository : RepositoryBase<ContentInventoryLogItem>
    {
    }
}
