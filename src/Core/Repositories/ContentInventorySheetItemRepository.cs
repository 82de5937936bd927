/*
 * Repository for ContentInventorySheetItem records; left unsealed, so subclasses may extend
 * RepositoryBase's behavior.
 */
using Lightning.Core.Repositories;
using Lightning.MAUI.Core.Services.Models.Reporting;

namespace Lightning.MAUI.Core.Repositories
{
    public class ContentInventorySheetItemRepository : RepositoryBase<ContentInventorySheetItem>
    {
    }
}
