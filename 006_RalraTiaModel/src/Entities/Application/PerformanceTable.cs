/*
 * Gives typed access to the "Performance" table of PerformanceRecord rows through an inner
 * AzureTable whose connection can be supplied at construction or later through properties. The
 * three setters share the stored connection string, endpoint and credential, and each rebuilds the
 * inner table once it has what it needs, which resets the lazy client and the create-if-missing
 * check. After the parameterless constructor the inner table is null until a setter builds it, so
 * operations must wait for that.
 */
using Azure;
using Azure.Core;
using Azure.Data.Tables;
using RalraTia.Model.Entities;
using RalraTia.Model.Enums;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace RalraTia.Model.Entities.Application
{
    /// <summary>
    /// This is the performance table to capture all activity during the optimizer run that we would want to log as we move toward a full 
    /// system that will allow us to profile runs.  We will log every stage of an optimizer run to capture
    /// all activity related to that run.
    /// </summary>
    public class PerformanceTable : IAzureTable<PerformanceRecord>
    {
        /// <summary>
        /// Mutable so the setters can replace it; each operation uses the most recently built
        /// instance.
        /// </summary>
        private AzureTable<PerformanceRecord> baseTable;
        private string connectionString;
        private Uri uri;
        private TokenCredential tokenCredential;

        public PerformanceTable(){}
        public PerformanceTable(string connectionString)
        {
            this.connectionString = connectionString;
            // The partition key "RalraTia.Model.PerformanceItem" comes from the record default, so
            // row keys here are a program's PID as text.
            this.baseTable = new AzureTable<PerformanceRecord>("Performance", new PerformanceRecord().PartitionKey, connectionString);
        }

        public PerformanceTable(Uri uri, TokenCredential tokenCredential)
        {
            this.uri = uri;
            this.tokenCredential = tokenCredential;
            this.baseTable = new AzureTable<PerformanceRecord>("Performance", new PerformanceRecord().PartitionKey, uri, tokenCredential);
        }

        public string TableConnectionString
        {
            get => connectionString;
            set
            {
                // Null, empty or repeated strings leave the current table alone; a new one
                // replaces it with a connection-string table, even if it was built from a
                // credential.
                if (!string.IsNullOrEmpty(value) && connectionString != value)
                {
                    connectionString = value;
                    this.baseTable = new AzureTable<PerformanceRecord>("Performance", new PerformanceRecord().PartitionKey, connectionString);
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
                    // Without a credential the new endpoint is only stored; the table is built
                    // when TokenCredential is assigned later.
                    if (tokenCredential != null)
                    {
                        this.baseTable = new AzureTable<PerformanceRecord>("Performance", new PerformanceRecord().PartitionKey, uri, tokenCredential);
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
                    // Mirrors the endpoint setter: with an endpoint already known the table is
                    // rebuilt at once, otherwise the credential waits for URIEndPoint.
                    if(uri != null)
                    {
                        this.baseTable = new AzureTable<PerformanceRecord>("Performance", new PerformanceRecord().PartitionKey, uri, tokenCredential);
                    }
                }
            }
        }

        public PerformanceRecord GetRecord(string rowKey)  => this.baseTable.GetRecord(rowKey);
        public Pageable<PerformanceRecord> Query(Expression<Func<PerformanceRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null) => this.baseTable.Query(filter, maxPerPage, select);
        public bool Add(PerformanceRecord record) => this.baseTable.Add(record);
        public bool Upsert(PerformanceRecord record) => this.baseTable.Upsert(record);
        public bool Delete(PerformanceRecord record) => this.baseTable.Delete(record);
        public bool Delete(string rowKey) => this.baseTable.Delete(rowKey);
        public async Task<bool> DeleteBatchAsync(IEnumerable<string> rowKeys)
        {
            // Deletes the listed PIDs as one transaction in the performance partition; any failure
            // in the batch returns false.
            return await this.baseTable.DeleteBatchAsync(rowKeys);
        }
        public bool DeleteTable() => this.baseTable.DeleteTable();
    }
}
