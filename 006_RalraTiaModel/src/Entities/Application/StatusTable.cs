/*
 * Wraps a generic AzureTable of StatusRecord bound to the "Status" table and passes reads,
 * queries, writes and deletes on to it, with awaitable versions of query and upsert. The inner
 * table is built from a connection string or from an endpoint plus token credential. That happens
 * at construction or later through properties that rebuild it when their value changes.
 * IsConfigured lets callers check that enough has been supplied before using the data methods,
 * since a parameterless instance has no inner table.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Azure;
using Azure.Core;

namespace RalraTia.Model.Entities.Application
{
    /// <summary>
    /// Table storage for application status
    /// </summary>
    public class StatusTable() : IAzureTable<StatusRecord>
    {
        /// <summary>
        /// Null after the parameterless constructor until a connection string, or both endpoint and
        /// credential, have been assigned.
        /// </summary>
        AzureTable<StatusRecord> baseTable;

        string connectionString;
        Uri uri;
        TokenCredential tokenCredential;


        public StatusTable(string connectionString) : this()
        {
            this.connectionString = connectionString;
            this.baseTable = new($"Status", new StatusRecord().PartitionKey,  connectionString);
        }
        public StatusTable(Uri uri, TokenCredential tokenCredential) : this()
        {
            this.uri = uri;
            this.tokenCredential = tokenCredential;
            this.baseTable = new($"Status", new StatusRecord().PartitionKey, uri, tokenCredential);
        }


        public string TableConnectionString
        {
            get { return connectionString; }
            set
            {
                // Null, empty or unchanged values are ignored and keep the current inner table.
                if (!string.IsNullOrEmpty(value) && connectionString != value)
                {
                    connectionString = value;
                    baseTable = new($"Status", new StatusRecord().PartitionKey,  connectionString);
                }
            }
        }

        public Uri URIEndPoint
        {
            get { return uri; }
            set
            {
                if (value != null && uri != value)
                {
                    uri = value;
                    // Waits for the credential too; whichever of endpoint and credential is
                    // assigned second builds the table.
                    if (tokenCredential != null)
                    {
                        baseTable = new($"Status", new StatusRecord().PartitionKey, uri, tokenCredential);
                    }
                }
            }
        }

        public TokenCredential TokenCredential
        {
            get { return tokenCredential; }
            set
            {
                if (value != null && tokenCredential != value)
                {
                    tokenCredential = value;
                    if (uri != null)
                    {
                        baseTable = new($"Status", new StatusRecord().PartitionKey, uri, tokenCredential);
                    }
                }
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true for a non-empty connection string
        /// alone, or for endpoint and credential together; an endpoint without a credential gives
        /// false.
        /// </summary>
        public bool IsConfigured { get => !string.IsNullOrEmpty(TableConnectionString) || URIEndPoint != null && TokenCredential != null; }

        public StatusRecord GetRecord(string rowKey) => baseTable.GetRecord(rowKey);

        public Pageable<StatusRecord> Query(System.Linq.Expressions.Expression<Func<StatusRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null)
            => baseTable.Query(filter, maxPerPage, select);

        public async Task<AsyncPageable<StatusRecord>> QueryAsync(System.Linq.Expressions.Expression<Func<StatusRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null)
            => await baseTable.QueryAsync(filter, maxPerPage, select);

        public bool Add(StatusRecord record) => baseTable.Add(record);

        public bool Upsert(StatusRecord record) => baseTable.Upsert(record);

        public async Task<bool> UpsertAsync(StatusRecord record) => await baseTable.UpsertAsync(record);

        public bool Delete(StatusRecord record) => baseTable.Delete(record);

        public bool Delete(string rowKey) => baseTable.Delete(rowKey);

        public bool DeleteTable() => baseTable.DeleteTable();
    }

}
