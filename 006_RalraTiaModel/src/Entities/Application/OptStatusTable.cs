/*
 * Gives typed access to the "OptStatus" table through an inner AzureTable whose connection can
 * also be set or changed after construction. Each setter for connection string, endpoint or
 * credential replaces the inner table once it has enough to build one, which also discards the old
 * client and its create-if-missing check. After the parameterless constructor nothing is built, so
 * TableConnectionString, or both URIEndPoint and TokenCredential, must be set before any record
 * operation.
 */
using Azure;
using Azure.Core;
using Azure.Data.Tables;
using RalraTia.Model.Enums;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace RalraTia.Model.Entities.Application
{
    public class OptStatusTable : IAzureTable<OptStatusRecord>
    {
        /// <summary>
        /// Not readonly because the setters swap in a new AzureTable; operations use whichever
        /// instance was built last.
        /// </summary>
        private AzureTable<OptStatusRecord> baseTable;
        private string connectionString;
        private Uri uri;
        private TokenCredential tokenCredential;

        public OptStatusTable(){}
        public OptStatusTable(string connectionString)
        {
            this.connectionString = connectionString;
            this.baseTable = new AzureTable<OptStatusRecord>("OptStatus", new OptStatusRecord().PartitionKey, connectionString);
        }

        public OptStatusTable(Uri uri, TokenCredential tokenCredential)
        {
            this.uri = uri;
            this.tokenCredential = tokenCredential;
            this.baseTable = new AzureTable<OptStatusRecord>("OptStatus", new OptStatusRecord().PartitionKey, uri, tokenCredential);
        }

        public string TableConnectionString
        {
            get => connectionString;
            set
            {
                // Null, empty or unchanged values are ignored, so reassigning the same string does
                // not rebuild; a new value switches to connection-string access even if the table
                // was built from a credential.
                if (!string.IsNullOrEmpty(value) && connectionString != value)
                {
                    connectionString = value;
                    this.baseTable = new AzureTable<OptStatusRecord>("OptStatus", new OptStatusRecord().PartitionKey, connectionString);
                }
            }
        }

        public Uri URIEndPoint
        {
            get => uri;
            set
            {
                if (value != null && uri != value)
                {
                    uri = value;
                    // An endpoint alone cannot build a client; if the credential is missing, the
                    // table is built later when TokenCredential is set, so the two can be assigned
                    // in either order.
                    if (tokenCredential != null)
                    {
                        this.baseTable = new AzureTable<OptStatusRecord>("OptStatus", new OptStatusRecord().PartitionKey, uri, tokenCredential);
                    }
                }
            }
        }

        public TokenCredential TokenCredential
        {
            get => tokenCredential;
            set
            {
                if (value != null && tokenCredential != value)
                {
                    tokenCredential = value;
                    if(uri != null)
                    {
                        this.baseTable = new AzureTable<OptStatusRecord>("OptStatus", new OptStatusRecord().PartitionKey, uri, tokenCredential);
                    }
                }
            }
        }

        public OptStatusRecord GetRecord(string rowKey)  => this.baseTable.GetRecord(rowKey);
        public Pageable<OptStatusRecord> Query(Expression<Func<OptStatusRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null) => this.baseTable.Query(filter, maxPerPage, select);
        public bool Add(OptStatusRecord record) => this.baseTable.Add(record);
        public bool Upsert(OptStatusRecord record) => this.baseTable.Upsert(record);
        public bool Delete(OptStatusRecord record) => this.baseTable.Delete(record);
        public bool Delete(string rowKey) => this.baseTable.Delete(rowKey);
        public async Task<bool> DeleteBatchAsync(IEnumerable<string> rowKeys)
        {
            // All keys go into one transaction in this table's partition; false means the
            // transaction failed or some delete did not report 204.
            return await this.baseTable.DeleteBatchAsync(rowKeys);
        }
        public bool DeleteTable() => this.baseTable.DeleteTable();
    }
}
