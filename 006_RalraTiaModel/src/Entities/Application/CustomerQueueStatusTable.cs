/*
 * Binds CustomerQueueStatusRecord to the "CustomerQueueStatus" table, passing each operation
 * straight to an inner AzureTable so callers can work through the IAzureTable interface.
 */
using Azure;
using Azure.Core;
using Azure.Data.Tables;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace RalraTia.Model.Entities.Application
{
    public class CustomerQueueStatusTable : IAzureTable<CustomerQueueStatusRecord>  
    {
        private readonly AzureTable<CustomerQueueStatusRecord> baseTable;

        public CustomerQueueStatusTable(string connectionString)
        {
            // Taking the partition key from a new record's default keeps it equal to the partition
            // rows are written to; GetRecord and Delete(string) combine it with the run ID given
            // as row key.
            this.baseTable = new AzureTable<CustomerQueueStatusRecord>("CustomerQueueStatus", new CustomerQueueStatusRecord().PartitionKey, connectionString);
        }

        public CustomerQueueStatusTable(Uri uri, TokenCredential tokenCredential)
        {
            // Credential-based variant; the inner AzureTable uses this path only when both the
            // endpoint and the credential are non-null.
            this.baseTable = new AzureTable<CustomerQueueStatusRecord>("CustomerQueueStatus", new CustomerQueueStatusRecord().PartitionKey, uri, tokenCredential);
        }

        public CustomerQueueStatusRecord GetRecord(string rowKey)  => this.baseTable.GetRecord(rowKey);
        public Pageable<CustomerQueueStatusRecord> Query(Expression<Func<CustomerQueueStatusRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null) => this.baseTable.Query(filter, maxPerPage, select);
        public bool Add(CustomerQueueStatusRecord record) => this.baseTable.Add(record);
        public bool Upsert(CustomerQueueStatusRecord record) => this.baseTable.Upsert(record);
        public bool Delete(CustomerQueueStatusRecord record) => this.baseTable.Delete(record);
        public bool Delete(string rowKey) => this.baseTable.Delete(rowKey);
        public bool DeleteTable() => this.baseTable.DeleteTable();
    }
}
