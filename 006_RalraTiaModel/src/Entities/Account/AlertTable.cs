/*
 * Wraps a generic AzureTable of AlertRecord bound to the "Alerts" table and passes every read,
 * query, write and delete on to it. The inner table is built either from a connection string or
 * from an endpoint plus token credential. That can happen at construction or later through the
 * three properties, each of which replaces the inner table when its value changes. A parameterless
 * instance has no inner table, so one of these setups must happen before any data method is
 * called.
 */
using Azure;
using Azure.Core;
using System;
using System.Collections.Generic;

namespace RalraTia.Model.Entities.Account
{
    public class AlertTable() : IAzureTable<AlertRecord>
    {
        /// <summary>
        /// Null until a constructor with arguments or a setter assigns it; every data method below
        /// dereferences it.
        /// </summary>
        AzureTable<AlertRecord> baseTable;

        string connectionString;
        Uri uri;
        TokenCredential tokenCredential;


        public AlertTable(string connectionString) : this()
        {
            this.connectionString = connectionString;
            this.baseTable = new($"Alerts", new AlertRecord().PartitionKey, connectionString);
        }
        public AlertTable(Uri uri, TokenCredential tokenCredential) : this()
        {
            this.uri = uri;
            this.tokenCredential = tokenCredential;
            this.baseTable = new($"Alerts", new AlertRecord().PartitionKey, uri, tokenCredential);
        }


        public string TableConnectionString
        {
            get { return connectionString; }
            set
            {
                // Null, empty or unchanged values are ignored, so assigning the same string again
                // does not rebuild the inner table; a new string replaces it even if an endpoint
                // was used before.
                if (!string.IsNullOrEmpty(value) && connectionString != value)
                {
                    connectionString = value;
                    baseTable = new($"Alerts", new AlertRecord().PartitionKey, connectionString);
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
                    // The rebuild waits until both endpoint and credential are present, so they
                    // may be set in either order; whichever is assigned second builds the table.
                    if (tokenCredential != null)
                    {
                        baseTable = new($"Alerts", new AlertRecord().PartitionKey, uri, tokenCredential);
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
                    // Mirrors the endpoint setter: with an endpoint already stored, a new
                    // credential rebuilds the table at once.
                    if (uri != null)
                    {
                        baseTable = new($"Alerts", new AlertRecord().PartitionKey, uri, tokenCredential);
                    }
                }
            }
        }

        public AlertRecord GetRecord(string rowKey) => baseTable.GetRecord(rowKey);

        public Pageable<AlertRecord> Query(System.Linq.Expressions.Expression<Func<AlertRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null)
            => baseTable.Query(filter, maxPerPage, select);

        public bool Add(AlertRecord record) => baseTable.Add(record);

        public bool Upsert(AlertRecord record) => baseTable.Upsert(record);

        public bool Delete(AlertRecord record) => baseTable.Delete(record);

        public bool Delete(string rowKey) => baseTable.Delete(rowKey);

        public bool DeleteTable() => baseTable.DeleteTable();
    }
}
