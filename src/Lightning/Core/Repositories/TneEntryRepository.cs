/*
 * Stores TneEntry records and migrates an existing table in two SQLite transactions. The first
 * rebuilds the table with generated GUID keys if it lacks the primary key column. The second
 * backfills unset CreatedDate values from TransactionDate. The injected id provider supplies the
 * new keys.
 */
using Lightning.MAUI.Core.Framework.DataProvider;
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;
using SQLite;

namespace Lightning.Core.Repositories;

public class TneEntryRepository : RepositoryBase<TneEntry>
{
    private readonly IIdProvider _idProvider;

    /// <summary>
    /// The id provider is only used by the key-column migration below.
    /// </summary>
    public TneEntryRepository(IIdProvider idProvider)
    {
        _idProvider = idProvider;
    }

    /// <summary>
    /// Does nothing when the table does not exist yet. The migrations run in order, so rebuilt rows
    /// with an unset CreatedDate still get backfilled.
    /// </summary>
    protected override async Task OnBeforeTableCreatedAsync()
    {
        if (await GetTableExistsAsync())
        {
            await Connection.RunInTransactionAsync(connection =>
            {
                TableQuery<TneEntry> tneEntries = connection.Table<TneEntry>();
                TableMapping mapping = connection.GetMapping<TneEntry>();
                List<SQLiteConnection.ColumnInfo> columns = connection.GetTableInfo(mapping.TableName);

                // if the id column doesn't exist, recreate the table with an Id
                if (!columns.Any(x => x.Name.Equals(mapping.PK.Name)))
                {
                    // Rows are read fully before the drop, which would otherwise lose them, and a
                    // throw in any step rolls the whole transaction back.
                    List<TneEntry> tnes = tneEntries.ToList();
                    // The old table had no key column, so every row receives a fresh GUID.
                    foreach (TneEntry tne in tnes) { tne.Id = _idProvider.GetGuid(); }
                    connection.DropTable<TneEntry>();
                    connection.CreateTable<TneEntry>();
                    connection.InsertAll(tnes);
                }
            });

            await Connection.RunInTransactionAsync(connection => 
            {
                TableQuery<TneEntry> tneEntries = connection.Table<TneEntry>();
                // DateTimeOffset.MinValue marks a CreatedDate that was never set.
                if (tneEntries.Count(x => x.CreatedDate == DateTimeOffset.MinValue) > 0) 
                {
                    List<TneEntry> tnesToUpdate = tneEntries.Where(x => x.CreatedDate == DateTimeOffset.MinValue).ToList();
                    foreach (TneEntry tne in tnesToUpdate)
                    {
                        tne.CreatedDate = tne.TransactionDate;
                        // InsertOrReplace matches on the primary key, so it overwrites the
                        // existing row instead of adding a duplicate.
                        connection.InsertOrReplace(tne);
                    }
                }
            });
        }
    }
}
