using Azure;
using Azure.Data.Tables;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace RalraTia.Model.Entities
{
    public interface IAzureTable<T> where T : class, ITableEntity, new()
    {
        /// <summary>
        /// Returns a record from the table that matches the rowKey.
        /// </summary>
        T GetRecord(string rowKey);

        /// <summary>
        /// Queries the table using [filter] and returns any matching records.
        /// </summary>
        Pageable<T> Query(Expression<Func<T, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null);

        /// <summary>
        /// Adds a new T to the DB.  If the record already exists it will return false
        /// as an existing record cannot be overwritten.  Use Upsert for that.
        /// </summary>
        bool Add(T record);

        /// <summary>
        /// Inserts or updates a record.
        /// </summary>
        bool Upsert(T record);

        /// <summary>
        /// Deletes a record from the AzureTable, record must match explicit type T.
        /// </summary>
        bool Delete(T record);

        /// <summary>
        /// Deletes a record from the AzureTable based on RowKey.
        /// </summary>
        bool Delete(string rowKey);

        /// <summary>
        /// Deletes the table shell.  Note, ALL records in the table will be deleted
        /// when called.
        /// </summary>
        bool DeleteTable();
    }
}
