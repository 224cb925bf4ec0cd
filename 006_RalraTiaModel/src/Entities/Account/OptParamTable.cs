/*
 * Binds a generic AzureTable of OptParamRecord to the "OptParams" table, using the partition key
 * of a freshly built record, and passes every read, query, write and delete on to it unchanged.
 * The inner table is readonly and set once by whichever constructor runs, from either a connection
 * string or an endpoint plus token credential. Changing the storage target therefore means
 * creating a new OptParamTable.
 */
using Azure;
using Azure.Core;
using System;
using System.Collections.Generic;

namespace RalraTia.Model.Entities.Account
{
    public class OptParamTable : IAzureTable<OptParamRecord>
    {
        readonly AzureTable<OptParamRecord> baseTable;

        /// <summary>
        /// Initializes OptParamTable with separately defined connection string
        /// </summary>

        public OptParamTable(string connectionString)
        {
            this.baseTable = new($"OptParams", new OptParamRecord().PartitionKey, connectionString); 
        }

        /// <summary>
        /// Initializes table storage with separately defined uri and token credential
        /// </summary>
        public OptParamTable(Uri uri, TokenCredential tokenCredential)
        {
            this.baseTable = new($"OptParams", new OptParamRecord().PartitionKey, uri, tokenCredential);
        }

        public OptParamRecord GetRecord(string rowKey) => baseTable.GetRecord(rowKey);

        public Pageable<OptParamRecord> Query(System.Linq.Expressions.Expression<Func<OptParamRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null)
            => baseTable.Query(filter, maxPerPage, select);

        public bool Add(OptParamRecord record) => baseTable.Add(record);

        public bool Upsert(OptParamRecord record) => baseTable.Upsert(record);

        public bool Delete(OptParamRecord record) => baseTable.Delete(record);

        public bool Delete(string rowKey) => baseTable.Delete(rowKey);

        public bool DeleteTable() => baseTable.DeleteTable();
    }
}
