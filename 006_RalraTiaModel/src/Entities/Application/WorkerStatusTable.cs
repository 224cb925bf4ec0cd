/*
 * Wraps a generic AzureTable of WorkerStatusRecord bound to the "WorkerStatus" table and passes on
 * reads, queries, writes and deletes, including an awaitable batch delete by row key. The inner
 * table comes from a connection string or from an endpoint plus token credential. These are
 * supplied at construction or later through properties that rebuild it when their value changes. A
 * parameterless instance has no inner table until one of those setups is completed.
 */
using RalraTia.Model.Constants;
using System;
using System.Collections.Generic;
using Azure;
using Azure.Core;
using System.Threading.Tasks;

namespace RalraTia.Model.Entities.Application
{
    /// <summary>
    /// Table storage for Backgroud Worker status
    /// </summary>
    /// <remarks>
    /// This table records messages when a background task is executed
    /// </remarks>
    public class WorkerStatusTable() : IAzureTable<WorkerStatusRecord>
    {
        /// <summary>
        /// Null after the parameterless constructor; the setters below assign it once enough
        /// connection details exist.
        /// </summary>
        AzureTable<WorkerStatusRecord> baseTable;

        string connectionString;
        Uri uri;
        TokenCredential tokenCredential;

        public WorkerStatusTable(string connectionString) : this()
        {
            this.connectionString = connectionString;
            this.baseTable = new($"WorkerStatus", new WorkerStatusRecord().PartitionKey,  connectionString);
        }
        public WorkerStatusTable(Uri uri, TokenCredential tokenCredential) : this()
        {
            this.uri = uri;
            this.tokenCredential = tokenCredential;
            this.baseTable = new($"WorkerStatus", new WorkerStatusRecord().PartitionKey, uri, tokenCredential);
        }


        public string TableConnectionString
        {
            get { return connectionString; }
            set
            {
                // Null, empty or unchanged strings keep the existing inner table; a new string
                // replaces it even if an endpoint was configured before.
                if (!string.IsNullOrEmpty(value) && connectionString != value)
                {
                    connectionString = value;
                    baseTable = new($"WorkerStatus", new WorkerStatusRecord().PartitionKey,  connectionString);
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
                    // Needs the credential too; assigning endpoint and credential in either order
                    // builds the table on the second assignment.
                    if (tokenCredential != null)
                    {
                        baseTable = new($"WorkerStatus", new WorkerStatusRecord().PartitionKey, uri, tokenCredential);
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
                        baseTable = new($"WorkerStatus", new WorkerStatusRecord().PartitionKey, uri, tokenCredential);
                    }
                }
            }
        }

        public WorkerStatusRecord GetRecord(string rowKey) => baseTable.GetRecord(rowKey);

        public Pageable<WorkerStatusRecord> Query(System.Linq.Expressions.Expression<Func<WorkerStatusRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null)
            => baseTable.Query(filter, maxPerPage, select);

        public bool Add(WorkerStatusRecord record) => baseTable.Add(record);

        public bool Upsert(WorkerStatusRecord record) => baseTable.Upsert(record);

        public bool Delete(WorkerStatusRecord record) => baseTable.Delete(record);

        public bool Delete(string rowKey) => baseTable.Delete(rowKey);

        /// <summary>
        /// Stored rows are keyed by the RunID string of WorkerStatusRecord, so callers pass run
        /// GUID strings; the result is whatever the inner batch delete reports.
        /// </summary>
        public async Task<bool> DeleteBatchAsync(IEnumerable<string> rowKeys)
        => await baseTable.DeleteBatchAsync(rowKeys);

        public bool DeleteTable() => baseTable.DeleteTable();

    }
}
