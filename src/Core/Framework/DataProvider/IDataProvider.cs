/*
 * Generic data store contract with synchronous add, update and delete for single items or
 * collections of any type, plus Reconfigure to point it at a new path.
 */
using System.Collections.Generic;

namespace Lightning.MAUI.Core.Framework.DataProvider
{
    public interface IDataProvider
    {
        void Add<TItem>(TItem item);
        void AddAll<TItem>(IEnumerable<TItem> items);
        void Delete<TItem>(TItem item);
        void DeleteAll<TItem>(IEnumerable<TItem> items);
        void Update<TItem>(TItem item);
        void Reconfigure(string path);
    }
}
