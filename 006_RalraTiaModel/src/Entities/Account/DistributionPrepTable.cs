using Azure;
using Azure.Core;
using System;
using System.Collections.Generic;

namespace RalraTia.Model.Entities.Account
{
    /// <summary>
    /// Table to track status of each run for the Distribution Prep report
    /// </summary>
    public class DistributionPrepTable : IAzureTable<DistributionPrepRecord>
    {
        readonly AzureTable<DistributionPrepRecord> baseTable;

        /// <summary>
        /// Initializes DistributionPrepTable with separately defined connection string
        /// </summary>

        public DistributionPrepTable(string connectionString) 
        {
            this.baseTable = new($"DistributionPrep", new DistributionPrepRecord().PartitionKey,  connectionString);
        }

        /// <summary>
        /// Initializes table storage with separately defined uri and token credential
        /// </summary>
        public DistributionPrepTable(Uri uri, TokenCredential tokenCredential) 
        {
            this.baseTable = new($"DistributionPrep", new DistributionPrepRecord().PartitionKey, uri, tokenCredential);
        }

        public DistributionPrepRecord GetRecord(string rowKey) => baseTable.GetRecord(rowKey);

        public Pageable<DistributionPrepRecord> Query(System.Linq.Expressions.Expression<Func<DistributionPrepRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null)
            => baseTable.Query(filter, maxPerPage, select);

        public bool Add(DistributionPrepRecord record) => baseTable.Add(record);

        public bool Upsert(DistributionPrepRecord record) => baseTable.Upsert(record);

        public bool Delete(DistributionPrepRecord record) => baseTable.Delete(record);

        public bool Delete(string rowKey) => baseTable.Delete(rowKey);

        public bool DeleteTable() => baseTable.DeleteTable();
    }
}
