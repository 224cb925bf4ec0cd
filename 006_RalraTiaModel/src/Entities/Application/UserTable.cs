/*
 * Binds a generic AzureTable of UserRecord to the "Users" table, with the partition key taken from
 * a new UserRecord, and passes on each read, query, write and delete, plus an awaitable query.
 * Because UserRecord derives its RowKey from ID, each stored user's row key is its ID string. The
 * readonly inner table is set once by the constructor from either a connection string or an
 * endpoint and token credential.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Azure;
using Azure.Core;
using System.Text.Json;
using RalraTia.Model.Constants;

namespace RalraTia.Model.Entities.Application
{
    /// <summary>
    /// Table storage for users
    /// </summary>
    public class UserTable : IAzureTable<UserRecord>
    {
        readonly AzureTable<UserRecord> baseTable;

        /// <summary>
        /// Initializes UserTable with separately defined connection string
        /// </summary>

        public UserTable(string connectionString)
        {
            this.baseTable = new($"Users", new UserRecord().PartitionKey, connectionString);
        }

        /// <summary>
        /// Initializes table storage with separately defined uri and token credential
        /// </summary>
        public UserTable(Uri uri, TokenCredential tokenCredential)
        {
            this.baseTable = new($"Users", new UserRecord().PartitionKey, uri, tokenCredential);
        }

        public UserRecord GetRecord(string rowKey) => baseTable.GetRecord(rowKey);

        public Pageable<UserRecord> Query(System.Linq.Expressions.Expression<Func<UserRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null)
            =>  baseTable.Query(filter, maxPerPage, select);

        /// <summary>
        /// Awaits the inner table's QueryAsync and hands back the AsyncPageable it produces, with
        /// the same filter, page size and column selection.
        /// </summary>
        public async Task<AsyncPageable<UserRecord>> QueryAsync(System.Linq.Expressions.Expression<Func<UserRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null)
            => await baseTable.QueryAsync(filter, maxPerPage, select);

        public bool Add(UserRecord record) => baseTable.Add(record);

        public bool Upsert(UserRecord record) => baseTable.Upsert(record);

        public bool Delete(UserRecord record) => baseTable.Delete(record);

        public bool Delete(string rowKey) => baseTable.Delete(rowKey);

        public bool DeleteTable() => baseTable.DeleteTable();
    }
}
